/// <summary>
/// Unlock: open up new rooms.
/// </summary>
public class RoomToMoveType : MissionType
{
    public RoomToMoveType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.RoomsBought;
        Title = "ROOM TO MOVE";
        Description = "Buy {0} new rooms";
    }
}
