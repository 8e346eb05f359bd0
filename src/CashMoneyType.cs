/// <summary>
/// Tutorial: earn cash.
/// </summary>
public class CashMoneyType : MissionType
{
    public CashMoneyType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        // Only earned cash counts: AddCash reports CashEarned just when its earned flag is true.
        Counts = Measure.CashEarned;
        Title = "CASH MONEY";
        Description = "Earn ${0}";
    }
}
