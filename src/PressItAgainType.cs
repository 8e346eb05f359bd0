/// <summary>
/// Tutorial: press a room's buy-more button again and again.
/// </summary>
public class PressItAgainType : MissionType
{
    public PressItAgainType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.PurchaseMoreTaps;
        Title = "PRESS IT AGAIN";
        Description = "Tap Buy More on your rooms {0} times";
    }
}
