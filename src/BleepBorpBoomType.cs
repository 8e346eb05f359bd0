/// <summary>
/// IVI: shoot the drone down.
/// </summary>
public class BleepBorpBoomType : MissionType
{
    public BleepBorpBoomType(MissionManager manager, MissionCategory category)
        : base(manager, category)
    {
        Counts = Measure.DronesShot;
        Title = "BLEEP BORP BOOM";
        Description = "Shoot down {0} drones";
    }
}
