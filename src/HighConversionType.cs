/// <summary>
/// Mutants: gain a large number of mutants, which are the investors in this build.
/// </summary>
public class HighConversionType : MissionType
{
    public HighConversionType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.MutantsGained;
        Title = "HIGH CONVERSION";
        Description = "Gain {0} investors";
    }
}
