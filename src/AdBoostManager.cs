using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The earnings boosts: the multiplier the bonus wheel landed on and the extra multiplier of the drone.
/// Each lasts the settings' ad-boost minutes from when it was set, then falls back to 1; the earnings
/// are multiplied by both. The boosts and whether the wheel was ever spun are kept in the save.
/// </summary>
public class AdBoostManager : MelriLor.Core.Singleton<AdBoostManager>
{
    public Action onMultiplierChanged;
    public Action onExtraMultiplierChanged;

    /// <summary>
    /// Hears the multiplier a spin landed on.
    /// </summary>
    public Action<int> WheelSpun;

    int m_multiplier = 1;
    DateTime m_multiplierExpires;
    int m_extraMultiplier = 1;
    DateTime m_extraMultiplierExpires;

    /// <summary>
    /// The wheel's multiplier while it lasts, otherwise 1.
    /// </summary>
    public int CurrentMultiplier
    {
        get { return DateTime.UtcNow < m_multiplierExpires ? m_multiplier : 1; }
    }

    /// <summary>
    /// The drone's multiplier while it lasts, otherwise 1.
    /// </summary>
    public int ExtraMultiplier
    {
        get { return DateTime.UtcNow < m_extraMultiplierExpires ? m_extraMultiplier : 1; }
    }

    /// <summary>
    /// What the earnings are multiplied by.
    /// </summary>
    public int TotalMultiplier
    {
        get { return CurrentMultiplier * ExtraMultiplier; }
    }

    public bool HasSpunWheelOnce { get; private set; }

    /// <summary>
    /// Set while the wheel's video plays, so the return from it is no welcome back.
    /// </summary>
    public bool ShowedAd { get; set; }

    /// <summary>
    /// Asks the boosts store to open on its boosts.
    /// </summary>
    public bool ForceGoToBoost { get; set; }

    /// <summary>
    /// Stores the multiplier a spin landed on, for the next ad-boost minutes, and saves.
    /// </summary>
    public void SetMultiplier(int multiplier)
    {
        m_multiplier = multiplier;
        m_multiplierExpires = Expiry();
        HasSpunWheelOnce = true;
        Debug.Log(string.Format("AdBoost: {0}x until {1:u}", multiplier, m_multiplierExpires));
        Save();
        if (onMultiplierChanged != null)
        {
            onMultiplierChanged();
        }
    }

    /// <summary>
    /// Stores the drone's multiplier, for the next ad-boost minutes, and saves.
    /// </summary>
    public void SetExtraMultiplier(int multiplier)
    {
        m_extraMultiplier = multiplier;
        m_extraMultiplierExpires = Expiry();
        Debug.Log(string.Format("AdBoost: extra {0}x until {1:u}", multiplier, m_extraMultiplierExpires));
        Save();
        if (onExtraMultiplierChanged != null)
        {
            onExtraMultiplierChanged();
        }
    }

    /// <summary>
    /// Tells the listeners when a boost runs out.
    /// </summary>
    void Update()
    {
        if (m_multiplier > 1 && CurrentMultiplier == 1)
        {
            m_multiplier = 1;
            Debug.Log("AdBoost: the wheel's multiplier ran out");
            if (onMultiplierChanged != null)
            {
                onMultiplierChanged();
            }
        }
        if (m_extraMultiplier > 1 && ExtraMultiplier == 1)
        {
            m_extraMultiplier = 1;
            Debug.Log("AdBoost: the extra multiplier ran out");
            if (onExtraMultiplierChanged != null)
            {
                onExtraMultiplierChanged();
            }
        }
    }

    static DateTime Expiry()
    {
        return DateTime.UtcNow.AddMinutes(SettingsManager.Instance.AdBoostExpirationMinutes);
    }

    static void Save()
    {
        ClickerGameController.Instance.SaveableActions++;
        ClickerGameController.Instance.SaveData();
    }

    public Dictionary<string, object> ToDictionary()
    {
        return new Dictionary<string, object>
        {
            { "Multiplier", m_multiplier },
            { "MultiplierExpires", m_multiplierExpires.Ticks },
            { "ExtraMultiplier", m_extraMultiplier },
            { "ExtraMultiplierExpires", m_extraMultiplierExpires.Ticks },
            { "HasSpunWheelOnce", HasSpunWheelOnce }
        };
    }

    public void FromDictionary(Dictionary<string, object> data)
    {
        m_multiplier = JSONTools.ReadInt(ClickerGameController.Read(data, "Multiplier", 1));
        m_multiplierExpires = new DateTime(Convert.ToInt64(ClickerGameController.Read(data, "MultiplierExpires", 0L)), DateTimeKind.Utc);
        m_extraMultiplier = JSONTools.ReadInt(ClickerGameController.Read(data, "ExtraMultiplier", 1));
        m_extraMultiplierExpires = new DateTime(Convert.ToInt64(ClickerGameController.Read(data, "ExtraMultiplierExpires", 0L)), DateTimeKind.Utc);
        HasSpunWheelOnce = Convert.ToBoolean(ClickerGameController.Read(data, "HasSpunWheelOnce", false));
    }
}
