/// <summary>
/// The game's sounds, by name.
/// </summary>
public enum ClickerSound
{
    selection,
    piggyBankAddGold,
    piggyBankBuyAllAddGold,
    roomPurchase,
    droneExplode,
    droneFlying,
    wheelSpinCrazy,
    wheelBigWin,
    wheelSpin,
    nufPopup,
    breakPiggy,
    buyUpgrade
}
