using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tutorial state as data: which parts of the game are unlocked. A new profile starts with those the
/// "Unlockables" table marks UnlockedOnNewProfile.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    public enum Unlockable
    {
        ShopScreen
    }

    static TutorialManager s_instance;

    readonly HashSet<Unlockable> m_newProfileUnlocks = new HashSet<Unlockable>();
    readonly HashSet<Unlockable> m_unlocked = new HashSet<Unlockable>();

    public static TutorialManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<TutorialManager>();
            }
            return s_instance;
        }
    }

    public bool VideoPlaying { get; set; }

    public void Setup(List<object> gameData)
    {
        m_newProfileUnlocks.Clear();
        foreach (var item in gameData ?? new List<object>())
        {
            var row = item as Dictionary<string, object>;
            object name, unlocked;
            Unlockable unlockable;
            if (row != null && row.TryGetValue("Unlockable", out name) && Enum.TryParse(Convert.ToString(name), out unlockable) &&
                row.TryGetValue("UnlockedOnNewProfile", out unlocked) && Convert.ToBoolean(unlocked))
            {
                m_newProfileUnlocks.Add(unlockable);
            }
        }
    }

    public void OnNewProfile()
    {
        m_unlocked.Clear();
        m_unlocked.UnionWith(m_newProfileUnlocks);
    }

    public bool IsUnlocked(Unlockable unlockable)
    {
        return m_unlocked.Contains(unlockable);
    }

    public Dictionary<string, object> ToDictionary()
    {
        var unlocked = new List<object>();
        foreach (var unlockable in m_unlocked)
        {
            unlocked.Add(unlockable.ToString());
        }
        return new Dictionary<string, object> { { "Unlocked", unlocked } };
    }

    public void FromDictionary(Dictionary<string, object> data)
    {
        object list;
        if (!data.TryGetValue("Unlocked", out list) || !(list is List<object>))
        {
            OnNewProfile();
            return;
        }
        m_unlocked.Clear();
        foreach (var name in (List<object>)list)
        {
            Unlockable unlockable;
            if (Enum.TryParse(Convert.ToString(name), out unlockable))
            {
                m_unlocked.Add(unlockable);
            }
        }
    }
}
