/*
 * One purchasable shop entry built from a data row. SetData parses its id, topic, upgrade type,
 * reward, price and currency, and the name and description are looked up by ObjectId in
 * localization, with the stored text as fallback. Each frame, Update compares the player's cash or
 * gold with the price to set IsPurchaseable. OnPurchase picks an action by ObjectId and shows a
 * yes/no dialog, and only on confirmation does the callback apply the effect and call
 * PurchaseReceipt, which charges the price and reports the item's list position. SoundList, the
 * serialized set of audio clips, is also declared here.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopObjectController : MonoBehaviour, IListItem  {
	private ItemListController _listController;

	private bool _isPurchaseable;
	/// <summary>
	/// The setter calls ShowPurchaseableImage only when the value changes, so the per-frame
	/// assignment in Update does no work while the state holds.
	/// </summary>
	public bool IsPurchaseable { 
		get {
			return _isPurchaseable;
		}
		set {
			if(value != _isPurchaseable) {
				ShowPurchaseableImage(value);
			}
			_isPurchaseable = value;
		}
	} 
	public string ObjectId {
		get;
		set;
	}
	string _itemName;
	public string ItemName {
		get
		{
			// Looks up ObjectId + "_Name", e.g. "Wheel4x_Name", falling back to the stored name.
			// With ObjectId unset, the key becomes just "_Name".
			return LocalizationManager.Instance.GetLocalizedText(this.ObjectId + "_Name", _itemName);
		}
		set
		{
			_itemName = value;
		}
	}
	string _description;
	public string Description {
		get {
			return LocalizationManager.Instance.GetLocalizedText(this.ObjectId + "_Description", _description);
		}
		set {
			_description = value;
		}
	}
	private ClickerConstants.TopicType _itemTopic;
	public ClickerConstants.TopicType ItemTopic {
		get { return _itemTopic; }
		set { _itemTopic = value; }
	}
	private ClickerConstants.UpgradeType _upgradeType;
	public ClickerConstants.UpgradeType UpgradeType {
		get { return _upgradeType; }
		set { _upgradeType = value; }
	}
	private ClickerConstants.CashType _cashType;
	public ClickerConstants.CashType CashType {
		get { return _cashType; }
		set { _cashType = value; }	
	}
	private double _reward;
	public double Reward {
		get { return _reward; }
		set { _reward = value; }
	}
	private double _price;
	public double Price {
		get { return _price; }
		set { _price = value; }
	}
	private bool _isPurchased;
	public bool IsPurchased {
		get { return _isPurchased; }
		set { _isPurchased = value; }
	}

	/// <summary>
	/// Only keys present in the row are applied. Missing keys leave fields as they were, and a null
	/// row changes nothing.
	/// </summary>
	public void SetData(Dictionary<string, object> data) {
		if (data != null) {
			if (data.ContainsKey("ObjectId")) {
				ObjectId = data["ObjectId"].ToString();	
			} 
			// Enum.Parse accepts a member name matching case exactly, or a number, and throws on
			// other text. If that happens, the fields after the bad value are left unset.
			if (data.ContainsKey ("Game")) {
				string typeName = data["Game"].ToString();
				_itemTopic = (ClickerConstants.TopicType)System.Enum.Parse(typeof(ClickerConstants.TopicType), typeName);
			}
			if (data.ContainsKey ("Type")) {
				string typeName = data["Type"].ToString();
				_upgradeType = (ClickerConstants.UpgradeType)System.Enum.Parse(typeof(ClickerConstants.UpgradeType), typeName);
			}
			if (data.ContainsKey ("Amount")) {
				_reward = JSONTools.ReadDouble(data["Amount"]);
			}
			if (data.ContainsKey ("Cost")) {
				_price = JSONTools.ReadDouble(data["Cost"]);
			}
			if (data.ContainsKey ("CashType")) {
				string typeName = data["CashType"].ToString();
				_cashType = (ClickerConstants.CashType)System.Enum.Parse(typeof(ClickerConstants.CashType), typeName);
			}
		}
	}

	public void ResetData() {}

	public void ToDictionary(Dictionary<string, object> data) {
		// Writes an empty entry keyed by ObjectId. Dictionary.Add throws if another item with the
		// same id has already written one.
		data.Add(ObjectId, new Dictionary<string, object>());
	}

	public void FromDictionary(Dictionary<string, object> data) {}

	// Use this for initialization
	void Start () {
	}

	void Update () {
		// For an item whose CashType is neither Cash nor Gold, IsPurchaseable is never updated, so
		// it stays false by default.
		if(_cashType == ClickerConstants.CashType.Cash) {
			IsPurchaseable = ClickerGameController.Instance.CurrentCashTotal >= _price;
		}
		if(_cashType == ClickerConstants.CashType.Gold) {
			IsPurchaseable = ClickerGameController.Instance.CurrentGoldTotal >= _price;
		}
	}

	public void OnPurchase() {
		// Checked when the dialog opens. The price is charged later, in PurchaseReceipt, and only
		// after the player confirms.
		if(!IsPurchaseable) {
			MelriLor.Core.Log.Debug("Can't purchase: " + _itemName);
			return;
		}
		MelriLor.Core.Log.Debug("Purchasing " + _itemName);
		ClickerGameController cgc = ClickerGameController.Instance;
		// Each known ObjectId builds a localized title, prompt and description. Any other id shows
		// no dialog and charges nothing.
		if (this.ObjectId.Equals ("InvestorClaim")) {
			// Read before the dialog opens, so the figure shown and the amount animated on confirm
			// are the same captured value.
			double investorsGained = InvestorManager.Instance.InvestorsGainedOnRestart;
			string title = LocalizationManager.Instance.GetLocalizedText("Dialog_Shares_Claimed_Title", "Claim Shares");
			string message = LocalizationManager.Instance.GetLocalizedText("Dialog_Do_You_Want", "Are you sure you want to purchase");
			string description = LocalizationManager.Instance.GetLocalizedText("Dialog_Shares_Claimed_Description", "{0} shares without resetting?");
			// The localized description needs a {0} slot for the formatted number. string.Format
			// throws FormatException on malformed braces.
			description = string.Format(description, ClickerHelpers.PrettyPrintDouble(investorsGained, 2, false)); 
			
			// The lambda runs from PopupDialog.OnClickYes after the dialog is hidden. Choosing No
			// drops it, so nothing is charged.
			PopupDialog.Instance.ShowYesNoDialog(title, message, description, ()=> {
				ShopManager.Instance.StartSharesAnimation(investorsGained);
				cgc.InvestorsClaimed();
				PurchaseReceipt();
			}, false, ClickerSound.buyUpgrade);
		} else if (this.ObjectId.Equals("TimeWarp7")) {
			// Computed once when the dialog opens, and the same captured amount is shown and then
			// added if the player confirms.
			double earnings = cgc.EarningsInTimePeriod(604800d);
			string message = LocalizationManager.Instance.GetLocalizedText("Dialog_Do_You_Want", "Are you sure you want to purchase");
			string title = LocalizationManager.Instance.GetLocalizedText("Dialog_7_Day_Skip_Title", "7 Day Skip");
			string description = LocalizationManager.Instance.GetLocalizedText ("Dialog_7_Day_Skip_Description", "7 day skip and earn ${0}?");
			description = string.Format(description, ClickerHelpers.PrettyPrintDouble(earnings, 2, false)); 
			
			PopupDialog.Instance.ShowYesNoDialog(title, message, description, ()=> {
				cgc.AddCash(earnings, false);
				ShopManager.Instance.StartDaySkipAnimation(earnings);
				PurchaseReceipt();
			}, false, ClickerSound.buyUpgrade);
		} else if (this.ObjectId.Equals("Multiplier3x")) {
			string message = LocalizationManager.Instance.GetLocalizedText("Dialog_Do_You_Want", "Are you sure you want to purchase");
			string title = LocalizationManager.Instance.GetLocalizedText("Dialog_Multiplier_Title", "Multiplier");
			string description = LocalizationManager.Instance.GetLocalizedText("Dialog_Multiplier_Description", "+3x profit Multiplier?");
			
			PopupDialog.Instance.ShowYesNoDialog(title, message, description, ()=> {
				ShopManager.Instance.MultiplierPurchased();
				ShopManager.Instance.StartMultiplierAnimation();
				PurchaseReceipt();
			}, false, ClickerSound.buyUpgrade);
		} else if (this.ObjectId.Equals("Wheel4x")) {
			string message = LocalizationManager.Instance.GetLocalizedText("Dialog_Do_You_Want", "Are you sure you want to purchase");
			string title = LocalizationManager.Instance.GetLocalizedText("Dialog_Wheel4x_Title", "4x Wheel");
			string description = LocalizationManager.Instance.GetLocalizedText("Dialog_Wheel4x_Description", "improved wheel mulitpliers?");

			PopupDialog.Instance.ShowYesNoDialog(title, message, description, ()=> {
				ClickerGameController.Instance.HasBought4xWheel = true;
				ShopManager.Instance.StartWheelAnimation();
				PurchaseReceipt();
			}, false, ClickerSound.buyUpgrade);
		}
	}

	private void PurchaseReceipt() {
		ClickerGameController cgc = ClickerGameController.Instance;
		// Charges by CashType. Any other currency type is not charged.
		if (CashType == ClickerConstants.CashType.Cash) {
			cgc.RemoveCash(_price);
		}
		if (CashType == ClickerConstants.CashType.Gold) {
			cgc.RemoveGold(_price);
		}
		ItemListController listController = ShopManager.Instance.listController;
		if (listController != null && listController.Items != null) {
			// Reports the 1-based position of this item in the shop list, e.g. the third row as 3.
			// Items not found in the list are not reported.
			int index = ShopManager.Instance.listController.Items.IndexOf(this);
			if (index >= 0) {
				ClickerAnalytics.Instance.ReportGoldShopPurchase(index + 1);
			}
		}
	}

	private void ShowPurchaseableImage(bool show) {
	}
}

/// <summary>
/// Serializable so its clips appear in the Inspector when it is a field of a component. The Header
/// attributes only group the fields there, and any clip left unassigned stays null.
/// </summary>
[System.Serializable]
public class SoundList {
	[Header("UI")]
	public AudioClip selection;
	public AudioClip close;
	public AudioClip denomination;
	public AudioClip toggle;
	public AudioClip levelUpSmall;
	public AudioClip humanConvert;
	public AudioClip fairieGift;
	public AudioClip buyUpgrade;
	public AudioClip reset;
	public AudioClip buyCasino;
	public AudioClip storePurchase;
	public AudioClip nufPopup;
	public AudioClip celebration;
	public AudioClip wheelSpin;
	public AudioClip wheelBigWin;
	public AudioClip roomUpgrade;

	[Header("Doomsdays")]
	public AudioClip redButtonCoverOpen;
	public AudioClip redButton;
	public AudioClip siren;
	public AudioClip alarm;
	public AudioClip nuke;
	public AudioClip tsunami;
	public AudioClip volcano;
	public AudioClip meteor;
	public AudioClip ufo;
	public AudioClip locusts;
	public AudioClip monkeyDoomsday;
	public AudioClip zombies;
	public AudioClip robots;

	[Header("Rooms")]
	public AudioClip unlockWorkshop;
	public AudioClip unlockPower;
	public AudioClip unlockWater;
	public AudioClip unlockFood;
	public AudioClip unlockKitchen;
	public AudioClip unlockScience;
	public AudioClip unlockTraining;
	public AudioClip unlockHousing;
	public AudioClip unlockHobbies;
	public AudioClip unlockFun;

	[Header("Upgrades")]
	public AudioClip silverUpgrade;
	public AudioClip goldUpgrade;
	public AudioClip platinumUpgrade;

	[Header("IVI Drone")]
	public AudioClip droneExplode;
	public AudioClip droneFlying;
	public AudioClip dronePopup;
	public AudioClip wheelSpinCrazy;

	[Header("Space Base")]
	public AudioClip spaceBaseGatchaCreate;
	public AudioClip spaceBaseGatchaRocket;
	public AudioClip spaceBaseGatchaDuplicate;
	public AudioClip spaceBaseGoldCollect;

	[Header("Trophies")]
	public AudioClip silverTrophy;
	public AudioClip goldTrophy;
	public AudioClip platinumTrophy;

	[Header("Piggy Bank")]
	public AudioClip addGold;
	public AudioClip addGolds;
	public AudioClip breakPiggy;

	[Header("XMas")]
	public AudioClip christmasDoomsday;

	[Header("ChineseNewYear")]
	public AudioClip fireworksDoomsday;
}
