/// <summary>
/// Unlock: take rooms up to a higher rarity.
/// </summary>
public class UpgradeToRarityType : MissionType
{
    public UpgradeToRarityType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.RarityUpgrades;
        Title = "UPGRADE TO RARITY";
        Description = "Upgrade rooms to a higher rarity {0} times";
    }
}
