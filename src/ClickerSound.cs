/// <summary>
/// The game's sounds, by name.
/// </summary>
public enum ClickerSound
{
    /// <summary>
    /// Members take implicit values counting up from 0 in this order, so inserting one shifts the
    /// number of every member after it.
    /// </summary>
    selection,
    piggyBankAddGold,
    piggyBankBuyAllAddGold,
    /// <summary>
    /// Every CurrencyGenerator sets this as its OnPurchasedSound.
    /// </summary>
    roomPurchase,
    droneExplode,
    droneFlying,
    wheelSpinCrazy,
    wheelBigWin,
    wheelSpin,
    nufPopup,
    breakPiggy,
    buyUpgrade,
    redButton,
    siren,
    nuke,
    tsunami,
    volcano,
    meteor,
    ufo,
    locusts,
    monkeyDoomsday,
    zombies,
    robots
}
