/// <summary>
/// Pests: clear the pests out; the pests are the rooms' incidents in this build.
/// </summary>
public class ClearThemOutType : MissionType
{
    public ClearThemOutType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.IncidentsEnded;
        Title = "CLEAR THEM OUT";
        Description = "Clear {0} incidents";
    }
}
