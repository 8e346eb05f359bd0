/// <summary>
/// Mutants: take in more mutants, which are the investors in this build.
/// </summary>
public class HumanitarianType : MissionType
{
    public HumanitarianType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.MutantsGained;
        Title = "HUMANITARIAN";
        Description = "Gain {0} investors";
    }
}
