/*
 * Extends the item list with a per-frame gold balance refresh and a button handler that opens the
 * in-app purchase store.
 */
using UnityEngine;

public class ShopController : ItemListController {
	
	public override void Start() {
		base.Start();
		updateCurrentGoldBalance();
	}
	
	public override void Update () {
		base.Update();
		updateCurrentGoldBalance();
	}
	
	public void OnGetMoreGold(GameObject sender) {
		ClickerGameController.Instance._clickerUIController.OpenIAPStore();
	}
	
	private void updateCurrentGoldBalance () {
	}
}
