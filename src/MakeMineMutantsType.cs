/// <summary>
/// Gain mutants; in this build the mutants are the investors (tutorial and unlock).
/// </summary>
public class MakeMineMutantsType : MissionType
{
    public MakeMineMutantsType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.MutantsGained;
        Title = "MAKE MINE MUTANTS";
        Description = "Gain {0} investors";
    }
}
