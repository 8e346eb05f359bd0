/// <summary>
/// Tutorial: build the bunker up by buying its rooms.
/// </summary>
public class BunkerBuildType : MissionType
{
    public BunkerBuildType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.RoomsBought;
        Title = "BUNKER BUILD";
        Description = "Buy {0} new rooms";
    }
}
