/*
 * Holds the piggy bank's gold and its tuning values. Gold comes from the saved profile
 * (FromDictionary or OnNewProfile), and the tuning table comes separately through LoadData. Each
 * sets its own flag and calls OnAllDataLoaded, which clamps Gold into the range from 100 to the
 * maximum only once both have arrived, in either order. AddGold scales a count by a per-moment
 * reward, caps it at the maximum, notifies OnGoldChanged and saves. Claim pays the whole bank into
 * the game's gold and resets it to 100. IsEnabled gates both AddGold and Claim. ToDictionary
 * writes the two keys that FromDictionary reads.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;

public class PiggybankManager : SingletonInstance<PiggybankManager>
{
    public static readonly string PiggybankProductID = "b51b51515e7f425b80993a8a2005fa16";
    /// <summary>
    /// Starting balance and balance after a claim; the other piggy bank classes treat Gold equal to
    /// this value as an empty, broken bank.
    /// </summary>
    public const int DefaultGoldAmount = 100;

    public enum RewardMoment
    {
        RoomPerkPurchase
    }

    public bool PurchasedFromNormalStore = false;

    public int Gold { get; private set; }

    public int CTAGoldLimit
    {
        get
        {
            return m_ctaGoldLimit;
        }
    }

    public int MaxGold
    {
        get { return m_maximumGold; }
    }

    public bool IsEnabled
    {
        get
        {
            // The config flag enables the bank outright; otherwise it needs at least
            // m_unlockOnDoomsday lifetime resets (3 by default) and an unlocked shop screen.
            if (UserConfigManager.Instance != null && UserConfigManager.Instance.CurrentConfig.EnablePiggybank)
            {
                return true;
            }
            if (ClickerGameController.Instance.LifeTimeResets < m_unlockOnDoomsday)
            {
                return false;
            }
            if(!TutorialManager.Instance.IsUnlocked(TutorialManager.Unlockable.ShopScreen))
            {
                return false;
            }

            return true;
        }
    }

    // Whether or not an IAP has ever happened where gold was in the piggy bank
    public bool FirstGoldInPiggyBank { get { return m_firstGoldInPiggy; } set { m_firstGoldInPiggy = value; } }

    // Callback for when the gold in the bank changes
    public Action<int> OnGoldChanged;

    protected override void Awake()
    {
        base.Awake();

        // Every reward moment starts at 1 gold per unit, so AddGold and GetRewardAmount have a
        // value before the tuning table loads.
        var values = Enum.GetValues(typeof(RewardMoment)) as RewardMoment[];
        for (int i = 0; i < values.Length; i++)
        {
            m_rewardAmount[values[i]] = 1;
        }
    }

    public Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> dataDictionary = new Dictionary<string, object>();
        dataDictionary.Add("PiggybankGold", Gold);
        dataDictionary.Add("FirstGoldInPiggyBank", m_firstGoldInPiggy);
        return dataDictionary;
    }

    public void FromDictionary(Dictionary<string, object> data)
    {
        object tempObj = null;

        // A save without this key starts the bank at the default balance.
        if (data.TryGetValue("PiggybankGold", out tempObj))
        {
            Gold = Convert.ToInt32(tempObj);
        }
        else
        {
            Gold = DefaultGoldAmount;
        }
        if (data.TryGetValue("FirstGoldInPiggyBank", out tempObj))
        {
            m_firstGoldInPiggy = Convert.ToBoolean(tempObj);
        }
        else
        {
            m_firstGoldInPiggy = false;
        }

        m_loadedProfile = true;
        OnAllDataLoaded();
    }

    public void OnNewProfile()
    {
        Gold = DefaultGoldAmount;
        m_loadedProfile = true;
        OnAllDataLoaded();
    }

    public void LoadData(List<object> gameData)
    {
        if (gameData != null)
        {
            RewardMoment[] values = Enum.GetValues(typeof(RewardMoment)) as RewardMoment[];

            for (int i = 0; i < gameData.Count; ++i)
            {
                Dictionary<string, object> dict = gameData[i] as Dictionary<string, object>;

                // Just to be careful about key-value/array
                if (dict.ContainsKey("Key") && dict.ContainsKey("Value"))
                {
                    string key = dict["Key"].ToString();
                    int value = Convert.ToInt32(dict["Value"]);

                    // Keys made of GoldFrom plus a moment name, e.g. GoldFromRoomPerkPurchase, set
                    // that moment's per-unit reward; a name matching no moment changes nothing.
                    if(key.StartsWith("GoldFrom"))
                    {
                        for(int v = 0; v < values.Length; v++)
                        {
                            string actualKey = "GoldFrom" + values[v].ToString();
                            if (actualKey == key)
                            {
                                m_rewardAmount[values[v]] = value;
                            }
                        }
                    }
                    else if (key == "UnlockOnDoomsday")
                    {
                        m_unlockOnDoomsday = value;
                    }
                    else if (key == "MaximumGold")
                    {
                        m_maximumGold = value;
                    }
                    else if (key == "CTAGoldLimit")
                    {
                        m_ctaGoldLimit = value;
                    }
                }
            }
        }

        // Set even when gameData is null, so the built-in defaults count as the loaded table.
        m_loadedData = true;
        OnAllDataLoaded();
    }

    public int GetRewardAmount(RewardMoment moment)
    {
        int amount = 0;
        m_rewardAmount.TryGetValue(moment, out amount);
        return amount;
    }

    private void OnAllDataLoaded()
    {
        if (m_loadedData && m_loadedProfile)
        {
            // Example with the default maximum of 1250: a saved 2000 becomes 1250 and a saved 40
            // becomes 100.
            Gold = Mathf.Clamp(Gold, DefaultGoldAmount, m_maximumGold);
        }
    }

    public void AddGold(RewardMoment moment, int number, System.Object source)
    {
        if (!IsEnabled)
        {
            return;
        }

        // A count of 1 plays the single-gold sound; any other count plays the buy-all sound.
        if(number == 1)
        {
            SoundManager.Instance.PlaySoundType(ClickerSound.piggyBankAddGold, 0.3f);
        } else
        {
            SoundManager.Instance.PlaySoundType(ClickerSound.piggyBankBuyAllAddGold, 0.3f);
        }

        // Example: a reward of 1 per unit and number 5 give a delta of 5.
        int delta = m_rewardAmount[moment] * number;
        AddGold(delta, source);
    }

    private void AddGold(int delta, System.Object source)
    {
        // Example: Gold 1240, maximum 1250 and delta 30 trim the delta to 10; at Gold 1250 the
        // delta becomes 0, so the callback and the save below are both skipped.
        if ((Gold + delta) > m_maximumGold)
        {
            delta = m_maximumGold - Gold;
        }

        if (delta > 0)
        {
            Gold += delta;

            if (OnGoldChanged != null)
            {
                OnGoldChanged(delta);
            }

            ++ClickerGameController.Instance.SaveableActions;
            ClickerGameController.Instance.SaveData();
        }
    }

    public void Claim()
    {
        if (!IsEnabled)
        {
            return;
        }

        // The full balance is paid out, including the 100 starting gold, before the reset.
        ClickerGameController.Instance.AddGold(Gold);
        Gold = DefaultGoldAmount;

        ClickerGameController.Instance.SaveData();
    }

    public void DebugAddGold(int delta)
    {
    }

    private bool m_loadedProfile = false;
    private bool m_loadedData = false;
    private bool m_firstGoldInPiggy = false;

    private Dictionary<RewardMoment, int> m_rewardAmount = new Dictionary<RewardMoment, int>();
    private int m_maximumGold = 1250;
    private int m_ctaGoldLimit = 200;
    private int m_unlockOnDoomsday = 3;
}
