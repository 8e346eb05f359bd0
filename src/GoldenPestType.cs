/// <summary>
/// Pests: clear a pest from a golden room; the pests are the rooms' incidents in this build.
/// </summary>
public class GoldenPestType : MissionType
{
    public GoldenPestType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.GoldenIncidentsEnded;
        Title = "GOLDEN PEST";
        Description = "Clear {0} incidents in rooms of Gold rarity or better";
    }
}
