/// <summary>
/// Unlock: put roomie perks to work.
/// </summary>
public class PerkedUpType : MissionType
{
    public PerkedUpType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.PerksGained;
        Title = "PERKED UP";
        Description = "Put {0} roomie perks to work";
    }
}
