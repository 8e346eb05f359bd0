/// <summary>
/// Tutorial: end this world and move on. The next bunker opens after a reset; in this build a reset is the
/// wipe of the rooms.
/// </summary>
public class ConquerType : MissionType
{
    public ConquerType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.Resets;
        Title = "CONQUER THE WORLD!";
        Description = "Reset the bunker {0} time to open the next one";
    }
}
