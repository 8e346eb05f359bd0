/// <summary>
/// Tapping: redecorate the rooms with buy-more taps.
/// </summary>
public class RedecoratingType : MissionType
{
    public RedecoratingType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.PurchaseMoreTaps;
        Title = "REDECORATING";
        Description = "Tap Buy More on your rooms {0} times";
    }
}
