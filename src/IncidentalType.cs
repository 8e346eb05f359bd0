/// <summary>
/// Tapping: keep tapping a room while an incident is on in it.
/// </summary>
public class IncidentalType : MissionType
{
    public IncidentalType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.IncidentTaps;
        Title = "INCIDENTAL";
        Description = "Tap Buy More {0} times in rooms with an incident";
    }
}
