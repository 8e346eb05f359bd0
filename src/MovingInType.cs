/// <summary>
/// Roomies: get roomies to move in.
/// </summary>
public class MovingInType : MissionType
{
    public MovingInType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.RoomiesMovedIn;
        Title = "MOVING IN";
        Description = "Get {0} roomies to move in";
    }
}
