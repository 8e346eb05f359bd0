/*
 * Holds game settings with built-in defaults, exposes them read-only, and is found lazily in the
 * scene through Instance. Setup walks rows of key/value dictionaries and overwrites the matching
 * field for each recognised Setting name. Unknown names and rows lacking either key are skipped,
 * so settings absent from the data keep their defaults. Setup must run after InvestorManager
 * exists, because one setting is forwarded to it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SettingsManager : MonoBehaviour {

	private static SettingsManager _instance;
	
	public static SettingsManager Instance
	{
		get {
			if(_instance == null) { 
				_instance = GameObject.FindObjectOfType(typeof(SettingsManager)) as SettingsManager;
			}
			return _instance;
		}
	}
	
	private int _parseRefreshMinutes = 10;
	public int ParseRefreshMinutes {
		get { return _parseRefreshMinutes; }
	}
	
	private int _adBoostExpirationMinutes = 120;
	public int AdBoostExpirationMinutes {
		get { return _adBoostExpirationMinutes; }
	}

	private bool _unityAdsEnabled = true;
	public bool UnityAdsEnabled {
		get { return _unityAdsEnabled; }
	}
	private bool _flurryAdsEnabled = true;
	public bool FlurryAdsEnabled {
		get { return _flurryAdsEnabled; }
	}
	private bool _chartboostAdsEnabled = true;
	public bool ChartboostAdsEnabled {
		get { return _chartboostAdsEnabled; }
	}
	private bool _adColonyAdsEnabled = true;
	public bool AdColonyAdsEnabled {
		get { return _adColonyAdsEnabled; }
	}

	private float _startingInvestorBonus = 2.0f;
	public float StartingInvestorBonus {
		get { return _startingInvestorBonus; }
	}

	private int _welcomeBackVideoCooldown = 10800;
	public int WelcomeBackVideoCooldown {
		get { return _welcomeBackVideoCooldown; }
	}

	public void Setup(List<object> gameData) {
		if (gameData != null) {
			// Rows are applied in order, so if a setting name appears twice the later row wins.
			for (int i = 0; i < gameData.Count; i++) {
				Dictionary<string, object> row = gameData[i] as Dictionary<string, object>;
				if (row.ContainsKey ("Setting") && row.ContainsKey("Value")) {
					string setting = row ["Setting"].ToString();
					if (setting.Equals("PARSE_REFRESH_MINUTES")) {
						_parseRefreshMinutes = JSONTools.ReadInt(row ["Value"]);
					}
					if (setting.Equals("UNITY_ADS_ENABLED")) {
						// Convert.ToBoolean accepts bools, numbers (non-zero is true) and the
						// strings True or False in any case. Any other string throws
						// FormatException, which stops the loop partway.
						_unityAdsEnabled = Convert.ToBoolean(row ["Value"]);
					}
					if (setting.Equals("FLURRY_ADS_ENABLED")) {
						_flurryAdsEnabled = Convert.ToBoolean(row ["Value"]);
					}
					if (setting.Equals("CHARTBOOST_ADS_ENABLED")) {
						_chartboostAdsEnabled = Convert.ToBoolean(row ["Value"]);
					}
					if (setting.Equals("ADCOLONY_ADS_ENABLED")) {
						_adColonyAdsEnabled = Convert.ToBoolean(row ["Value"]);
					}
					if ( setting.Equals ("AD_BOOST_EXPIRATION_MIN")) {
						_adBoostExpirationMinutes = JSONTools.ReadInt(row ["Value"]);
					}
					// Pushed straight into InvestorManager, which must already exist.
					if (setting.Equals("INITIAL_SHARE_BONUS")) {
						// The value is read as a double and narrowed to float, so very precise
						// values lose digits.
						_startingInvestorBonus = (float)JSONTools.ReadDouble(row ["Value"]);
						InvestorManager.Instance.Bonus = _startingInvestorBonus;
					}
					if (setting.Equals("WELCOME_BACK_VIDEO_COOLDOWN")) {
						_welcomeBackVideoCooldown = JSONTools.ReadInt(row ["Value"]);						
					}
				}
			}
		}
	}
}
