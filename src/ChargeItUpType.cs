/// <summary>
/// IVI: tap the drone for its supercharge.
/// </summary>
public class ChargeItUpType : MissionType
{
    public ChargeItUpType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.DroneTaps;
        Title = "CHARGE IT UP";
        Description = "Tap {0} drones";
    }
}
