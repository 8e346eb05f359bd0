/// <summary>
/// Reset: press the reset, which wipes the rooms in this build.
/// </summary>
public class PressItType : MissionType
{
    public PressItType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.Resets;
        Title = "PRESS IT";
        Description = "Reset the bunker {0} times";
    }
}
