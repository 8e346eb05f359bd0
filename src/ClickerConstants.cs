/// <summary>
/// The game's shared enums.
/// </summary>
public static class ClickerConstants
{
    /// <summary>
    /// The rooms of a sector; a room's generator, roomie and perks are found by this index.
    /// </summary>
    public enum TopicType
    {
        Kitchen,
        Dorm,
        Gym,
        Lab,
        Farm,
        Armory,
        Workshop,
        Hospital,
        Vault,
        Reactor
    }

    /// <summary>
    /// A generator level's standing, shown by the room's idle animation.
    /// </summary>
    public enum Rarity
    {
        Common,
        Silver,
        Gold,
        Platinum
    }

    public enum Prize
    {
        Video
    }

    /// <summary>
    /// What a shop item does (the shop table's "Type").
    /// </summary>
    public enum UpgradeType
    {
        InvestorClaim,
        TimeWarp7,
        Multiplier3x,
        Wheel4x
    }

    /// <summary>
    /// The currency a price is paid in.
    /// </summary>
    public enum CashType
    {
        Cash,
        Gold
    }
}
