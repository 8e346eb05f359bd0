/// <summary>
/// Pests: sit out pest outbreaks; the pests are the rooms' incidents in this build.
/// </summary>
public class PestProblemType : MissionType
{
    public PestProblemType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.IncidentsStarted;
        Title = "PEST PROBLEM";
        Description = "Live through {0} incidents";
    }
}
