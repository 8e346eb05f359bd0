using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's controller: once the loader has the game data it hands each manager its table, loads
/// the save (or starts a new profile), and only then reports GoodToGo. The save is one JSON text in
/// KeyValueStorage.
/// </summary>
public class ClickerGameController : MelriLor.Core.Singleton<ClickerGameController>
{
    public const string SaveKey = "ClickerSave";

    public ClickerUIController _clickerUIController;
    public WelcomeBackController _welcomeBackController;

    public bool GoodToGo { get; private set; }
    public double CurrentGoldTotal { get; private set; }
    public double CurrentCashTotal { get; private set; }
    public int LifeTimeResets { get; private set; }

    /// <summary>
    /// Cash earned this session, and in the profile's whole life.
    /// </summary>
    public double CurrentSessionCashTotal { get; private set; }
    public double LifeTimeEarnings { get; private set; }
    public bool HasBought4xWheel { get; set; }
    public DateTime WelcomeBackVideoNextAvailable { get; set; }
    public int LifeTimeGoldPurchaseCount { get; set; }

    /// <summary>
    /// The earnings per second: the output of every generator, times the active ad boosts.
    /// </summary>
    public double CashPerSecond { get { return CurrencyGeneratorManager.Instance.TotalOutput * AdBoostManager.Instance.TotalMultiplier; } }
    public bool HasBoughtGold { get; set; }

    /// <summary>
    /// Actions since the last save; SaveData sets it back to 0.
    /// </summary>
    public int SaveableActions { get; set; }

    double m_startingCash;
    DateTime m_lastSaveTime = DateTime.UtcNow;
    double m_lastSaveCashPerSecond;

    IEnumerator Start()
    {
        yield return new WaitUntil(() => GameLoader.Instance != null && GameLoader.Instance.GameConfigData != null);
        Setup(GameLoader.Instance.GameConfigData);
        LoadData();
        GoodToGo = true;
        _welcomeBackController.Show();
    }

    void Update()
    {
        if (GoodToGo)
        {
            AddCash(CashPerSecond * Time.deltaTime, true);
        }
    }

    /// <summary>
    /// Saves when the app goes to the background, and greets the player when it comes back.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (paused && GoodToGo)
        {
            SaveData();
        }
        else if (GoodToGo)
        {
            _welcomeBackController.Show();
        }
    }

    /// <summary>
    /// Adds cash; earned cash also counts toward the session's and the lifetime earnings.
    /// </summary>
    public void AddCash(double amount, bool earned)
    {
        CurrentCashTotal += amount;
        if (earned)
        {
            CurrentSessionCashTotal += amount;
            LifeTimeEarnings += amount;
            MissionType.Count(MissionType.Measure.CashEarned, amount);
        }
    }

    public double SecondsSinceLastSave()
    {
        return Math.Max(0, (DateTime.UtcNow - m_lastSaveTime).TotalSeconds);
    }

    /// <summary>
    /// What the generators earned since the last save: at the rate they had when it was saved, or at
    /// the current rate.
    /// </summary>
    public double EarningsSinceLastSave(bool atSavedRate)
    {
        return (atSavedRate ? m_lastSaveCashPerSecond : CashPerSecond) * SecondsSinceLastSave();
    }

    /// <summary>
    /// Signs in to the phone's game service; silent asks without showing its sign-in screen.
    /// </summary>
    public void DoSocialSignIn(bool silent, Action<bool> onComplete)
    {
        Social.localUser.Authenticate(success =>
        {
            if (onComplete != null)
            {
                onComplete(success);
            }
        });
    }

    /// <summary>
    /// Wipes the save and starts the game again from the loader.
    /// </summary>
    public void HardResetGame()
    {
        KeyValueStorage.Remove(SaveKey);
        KeyValueStorage.Flush();
        SceneManager.LoadScene("Loader");
    }

    void Setup(Dictionary<string, List<object>> configData)
    {
        SettingsManager.Instance.Setup(Table(configData, "Settings"));
        TutorialManager.Instance.Setup(Table(configData, "Unlockables"), Table(configData, "Tutorials"));
        PiggybankManager.Instance.LoadData(Table(configData, "Piggybank"));
        ShopManager.Instance.Setup(Table(configData, "Shop"));
        ShopManager.Instance.SetupCoinCloner(Table(configData, "CoinCloner"));
        InvestorManager.Instance.Setup(Table(configData, "Investors"));
        CurrencyGeneratorManager.Instance.Setup(Table(configData, "Generators"), Table(configData, "GeneratorLevels"));
        OddballManager.Instance.Setup(Table(configData, "Oddballs"));
        OddballPool.Instance.Initialise();
        m_startingCash = 0;
        foreach (var item in Table(configData, "Profile") ?? new List<object>())
        {
            var row = item as Dictionary<string, object>;
            if (row != null && Convert.ToString(Read(row, "Key", "")) == "StartingCash")
            {
                m_startingCash = JSONTools.ReadDouble(row["Value"]);
            }
        }
    }

    static List<object> Table(Dictionary<string, List<object>> configData, string name)
    {
        List<object> table;
        return configData.TryGetValue(name, out table) ? table : null;
    }

    public void AddGold(double amount)
    {
        CurrentGoldTotal += amount;
    }

    public void RemoveCash(double amount)
    {
        CurrentCashTotal -= amount;
    }

    public void RemoveGold(double amount)
    {
        CurrentGoldTotal -= amount;
    }

    /// <summary>
    /// What the generators earn in that many seconds at the current rate.
    /// </summary>
    public double EarningsInTimePeriod(double seconds)
    {
        return CashPerSecond * seconds;
    }

    /// <summary>
    /// Claims the investors a restart would bring, without the restart: they join the lifetime
    /// investors, and cash, rooms and resets stay as they are.
    /// </summary>
    public void InvestorsClaimed()
    {
        InvestorManager.Instance.LifeTimeInvestorsEarned += InvestorManager.Instance.InvestorsGainedOnRestart;
        SaveableActions++;
    }

    /// <summary>
    /// The doomsday restarts the run: the investors it brings are claimed, cash goes back to the
    /// profile's starting cash, the rooms are unbought again and the reset is counted; then it saves.
    /// </summary>
    public void CauseDoomsday()
    {
        InvestorsClaimed();
        CurrentCashTotal = m_startingCash;
        CurrencyGeneratorManager.Instance.ResetData();
        LifeTimeResets++;
        SaveData();
    }

    void LoadData()
    {
        string saved;
        var data = KeyValueStorage.TryGetValue(SaveKey, out saved) ? Json.Deserialize(saved) as Dictionary<string, object> : null;
        if (data == null)
        {
            PiggybankManager.Instance.OnNewProfile();
            ShopManager.Instance.Reset();
            TutorialManager.Instance.OnNewProfile();
            OddballManager.Instance.FromDictionary(new Dictionary<string, object>());
            MissionManager.Instance.WaitForReady();
            CurrentCashTotal = m_startingCash;
            return;
        }
        CurrentGoldTotal = JSONTools.ReadDouble(Read(data, "Gold", 0));
        CurrentCashTotal = JSONTools.ReadDouble(Read(data, "Cash", 0));
        LifeTimeResets = JSONTools.ReadInt(Read(data, "LifeTimeResets", 0));
        LifeTimeGoldPurchaseCount = JSONTools.ReadInt(Read(data, "LifeTimeGoldPurchaseCount", 0));
        HasBoughtGold = Convert.ToBoolean(Read(data, "HasBoughtGold", false));
        HasBought4xWheel = Convert.ToBoolean(Read(data, "HasBought4xWheel", false));
        LifeTimeEarnings = JSONTools.ReadDouble(Read(data, "LifeTimeEarnings", 0));
        InvestorManager.Instance.LifeTimeInvestorsEarned = JSONTools.ReadDouble(Read(data, "LifeTimeInvestorsEarned", 0));
        m_lastSaveTime = new DateTime(Convert.ToInt64(Read(data, "LastSave", DateTime.UtcNow.Ticks)), DateTimeKind.Utc);
        m_lastSaveCashPerSecond = JSONTools.ReadDouble(Read(data, "CashPerSecond", 0));
        WelcomeBackVideoNextAvailable = new DateTime(Convert.ToInt64(Read(data, "WelcomeBackVideoNextAvailable", 0L)));
        PiggybankManager.Instance.FromDictionary(Section(data, "Piggybank"));
        ShopManager.Instance.FromDictionary(Section(data, "Shop"));
        TutorialManager.Instance.FromDictionary(Section(data, "Tutorials"));
        DogCompanionManager.Instance.FromDictionary(Section(data, "DogCompanion"));
        CurrencyGeneratorManager.Instance.FromDictionary(Section(data, "Generators"));
        AdBoostManager.Instance.FromDictionary(Section(data, "AdBoost"));
        OddballManager.Instance.FromDictionary(Section(data, "Oddballs"));
        MissionManager.Instance.FromDictionary(Section(data, "Missions"));
    }

    /// <summary>
    /// A value of the save, or the default when it is missing or null.
    /// </summary>
    public static object Read(Dictionary<string, object> data, string key, object defaultValue)
    {
        object value;
        return data.TryGetValue(key, out value) && value != null ? value : defaultValue;
    }

    static Dictionary<string, object> Section(Dictionary<string, object> data, string key)
    {
        return Read(data, key, null) as Dictionary<string, object> ?? new Dictionary<string, object>();
    }

    /// <summary>
    /// Writes the save; with flush it goes to disc at once, otherwise with the next flush.
    /// </summary>
    public void SaveData(bool flush = true)
    {
        m_lastSaveTime = DateTime.UtcNow;
        m_lastSaveCashPerSecond = CashPerSecond;
        var data = new Dictionary<string, object>
        {
            { "Gold", CurrentGoldTotal },
            { "Cash", CurrentCashTotal },
            { "LifeTimeResets", LifeTimeResets },
            { "LifeTimeGoldPurchaseCount", LifeTimeGoldPurchaseCount },
            { "HasBoughtGold", HasBoughtGold },
            { "HasBought4xWheel", HasBought4xWheel },
            { "LifeTimeEarnings", LifeTimeEarnings },
            { "LifeTimeInvestorsEarned", InvestorManager.Instance.LifeTimeInvestorsEarned },
            { "LastSave", m_lastSaveTime.Ticks },
            { "CashPerSecond", m_lastSaveCashPerSecond },
            { "WelcomeBackVideoNextAvailable", WelcomeBackVideoNextAvailable.Ticks },
            { "Piggybank", PiggybankManager.Instance.ToDictionary() },
            { "Shop", ShopManager.Instance.ToDictionary() },
            { "Tutorials", TutorialManager.Instance.ToDictionary() },
            { "DogCompanion", DogCompanionManager.Instance.ToDictionary() },
            { "Generators", CurrencyGeneratorManager.Instance.ToDictionary() },
            { "AdBoost", AdBoostManager.Instance.ToDictionary() },
            { "Oddballs", OddballManager.Instance.ToDictionary() },
            { "Missions", MissionManager.Instance.ToDictionary() }
        };
        KeyValueStorage.SetValue(SaveKey, Json.Serialize(data));
        SaveableActions = 0;
        if (flush)
        {
            KeyValueStorage.Flush();
        }
    }
}
