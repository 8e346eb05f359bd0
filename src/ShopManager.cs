/*
 * Owns the coin cloner state (a profit multiplier and a purchase count), its cost tiers and the
 * shop item list, and is found lazily in the scene through Instance. Awake hooks store purchase
 * failures and creates the tier list that SetupCoinCloner fills and sorts and GetCoinClonerCost
 * reads. ToDictionary and FromDictionary save and restore the multiplier and count, after which
 * the currency generators are refreshed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Store;

public class ShopManager : MonoBehaviour {
	
	private static ShopManager _instance;
	
	public delegate void MultiplierChanged();
	public event MultiplierChanged onMultiplierChanged;
	
	public DCListController listController;
	public IAPStoreController iapController;

	public static ShopManager Instance
	{
		get {
			if ( _instance == null ) { 
				_instance = GameObject.FindObjectOfType(typeof(ShopManager)) as ShopManager;
			}
			return _instance;
		}
	}
	
	public static readonly double CoinClonerMultiplierBase = 2;
	public static readonly double OldCoinClonerMultiplierBase = 3;
	/// <summary>
	/// The setter clamps the value to at least 1, so loaded or reset values below 1 become 1.
	/// </summary>
	private double m_coinClonerMultiplier = 1;
	public double CoinClonerMultiplier {
		get{ return m_coinClonerMultiplier; }
		private set {
			m_coinClonerMultiplier = Mathd.Max(value, 1);
		}
	}
	public int NumCoinCloners {
		get;
		private set;
	}
	
	public List<object> Data 
	{
		get;
		private set;
	}

	public class CoinClonerCost {
		public int NumCoinCloners {get; set;}
		public int Cost {get; set;}
	}

	public System.Action CoinClonerPurchased;

	public List<CoinClonerCost> CoinClonerCosts {
		get; private set;
	}
	
	public Dictionary<string, object> ToDictionary() {
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("CoinClonerMultiplier", CoinClonerMultiplier);
		data.Add("NumCoinCloners", NumCoinCloners);
		return data;
	}
	
	public void FromDictionary(Dictionary<string, object> data) {
		object val = null;
		if (data.TryGetValue("CoinClonerMultiplier", out val)) {
			CoinClonerMultiplier = JSONTools.ReadDouble(val);
		}
		if (data.TryGetValue("NumCoinCloners", out val)) {
			NumCoinCloners = JSONTools.ReadInt(val);
		}
		if(data.TryGetValue("MultipliersPurchased", out val)) {
			double multipliersPurchased = JSONTools.ReadDouble(val);
			// When MultipliersPurchased is present, it overrides both values read above using
			// OldCoinClonerMultiplierBase. For example, 2 purchases give a multiplier of 6 and a
			// count of 2.
			CoinClonerMultiplier = multipliersPurchased * OldCoinClonerMultiplierBase; 
			NumCoinCloners = (int)multipliersPurchased;	
		}
		CurrencyGeneratorManager.Instance.Refresh();
	}

	void Awake() {
		if(iapController != null) {
			iapController.RegisterToStoreEvents();
			StoreManager.PurchaseFailed+=OnPurchaseFailed;
		}
		// SetupCoinCloner appends to this list without clearing it.
		CoinClonerCosts = new List<CoinClonerCost>();
	}

	void OnDestroy() {
		if(iapController != null) {
			iapController.UnregisterFromStoreEvents();
		}
	}

	void OnPurchaseFailed(string error) {
		MessagePopup.ShowErrorMessage("Dialog_PurchaseFailed", "Dialog_Title_Error");
	}
	
	public void Reset() {
		CoinClonerMultiplier = 1;
		NumCoinCloners = 1; 
	}
	
	public void Setup(List<object> gameData) {
		Data = gameData; 
		listController.SetupListCells(gameData, ItemListController.CellType.ShopObject);
	}
	
	public void SetupCoinCloner(List<object> gameData) {
		if (gameData != null) {
			object val = null;
			for (int i = 0; i < gameData.Count; i++) {
				Dictionary<string, object> row = gameData[i] as Dictionary<string, object>;
				if (row != null) {
					int numMult = -1;
					int cost = 0;
					if (row.TryGetValue("NumMultipliers", out val)) {
						numMult = System.Convert.ToInt32(val);
					}
					if (row.TryGetValue("Cost", out val)) {
						cost = System.Convert.ToInt32(val);
					}
					if (numMult != -1) {
						CoinClonerCosts.Add(new CoinClonerCost { NumCoinCloners = numMult, Cost = cost });
					}
				}
			}
			CoinClonerCosts.Sort((a, b) => a.NumCoinCloners.CompareTo(b.NumCoinCloners));
		}
	}

	public int GetCoinClonerCost() {
		// Walks the sorted tiers for the first whose count exceeds NumCoinCloners and returns the
		// tier before it. With tiers at 1, 3 and 5 and a count of 4, the tier at 5 stops the loop
		// and tier 3's cost is returned. Counts below the second tier get the first tier's cost,
		// counts at or past the last tier get the last cost, and an empty list gives 0.
		for (int i = 1; i < CoinClonerCosts.Count; i++) {
			if (NumCoinCloners < CoinClonerCosts[i].NumCoinCloners) {
				return CoinClonerCosts[i - 1].Cost;
			}
		}
		if (CoinClonerCosts.Count > 0) {
			return CoinClonerCosts.Last().Cost;
		}
		return 0;
	}

	public void MultiplierPurchased() {		
		// The first purchase sets the multiplier to the base and later ones add it, giving 2, 4, 6
		// for successive purchases.
		if (CoinClonerMultiplier <= 1.0) {
			CoinClonerMultiplier = CoinClonerMultiplierBase;
		} else {
			CoinClonerMultiplier += CoinClonerMultiplierBase;
		}
		NumCoinCloners += 1;
		if (CoinClonerPurchased != null) {
			CoinClonerPurchased();
		}
	}
	
	public void StartDaySkipAnimation(double amount)
	{
	}
	
	public void StartMultiplierAnimation () {
	}
	
	public void StartWheelAnimation () {
	}
	
	public void StartSharesAnimation(double amount)	{
	}
}
