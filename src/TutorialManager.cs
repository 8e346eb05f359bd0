/*
 * Setup turns the two tables into default sets, and OnNewProfile copies those defaults into the
 * live unlocked and completed sets. ToDictionary and FromDictionary save and restore the live sets
 * as lists of enum names. Setup must run first: until it does, the default sets are empty, so a
 * new profile would start with nothing unlocked or done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tutorial state as data: which parts of the game are unlocked and which tutorials are done. A new
/// profile starts with the unlockables the "Unlockables" table marks UnlockedOnNewProfile and the
/// tutorials the "Tutorials" table marks CompleteOnNewProfile. A tutorial has no steps here: starting
/// one that is not done completes it at once.
/// </summary>
public class TutorialManager : MelriLor.Core.Singleton<TutorialManager>
{
    public enum Unlockable
    {
        ShopScreen
    }

    readonly HashSet<Unlockable> m_newProfileUnlocks = new HashSet<Unlockable>();
    readonly HashSet<Unlockable> m_unlocked = new HashSet<Unlockable>();
    readonly HashSet<Tutorial.TutorialType> m_newProfileTutorials = new HashSet<Tutorial.TutorialType>();
    readonly HashSet<Tutorial.TutorialType> m_completed = new HashSet<Tutorial.TutorialType>();

    public event Action<Tutorial> OnTutorialEnded;

    /// <summary>
    /// The tutorial running now; with no tutorial steps, none ever is.
    /// </summary>
    public Tutorial CurrentTutorial { get; private set; }

    /// <summary>
    /// Set while the welcome-back greeting is up.
    /// </summary>
    public bool WelcomeBack { get; set; }

    public bool WelcomeBackShown { get; set; }

    public bool VideoPlaying { get; set; }

    public void Setup(List<object> gameData, List<object> tutorials)
    {
        m_newProfileTutorials.Clear();
        // A null table reads as empty. A row adds its tutorial only if it is a dictionary, names a
        // TutorialType member and has a flag that converts to true; a flag Convert.ToBoolean
        // cannot read, such as "yes", throws.
        foreach (var item in tutorials ?? new List<object>())
        {
            var row = item as Dictionary<string, object>;
            object name, complete;
            Tutorial.TutorialType type;
            if (row != null && row.TryGetValue("Tutorial", out name) && Enum.TryParse(Convert.ToString(name), out type) &&
                row.TryGetValue("CompleteOnNewProfile", out complete) && Convert.ToBoolean(complete))
            {
                m_newProfileTutorials.Add(type);
            }
        }
        // Setup clears only the defaults, so calling it again leaves the live sets as they are.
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
        // The live sets are replaced, not merged, and get their own copies of the defaults'
        // members, so later starts leave the defaults unchanged.
        m_unlocked.UnionWith(m_newProfileUnlocks);
        m_completed.Clear();
        m_completed.UnionWith(m_newProfileTutorials);
    }

    public bool IsComplete(Tutorial.TutorialType type)
    {
        return m_completed.Contains(type);
    }

    public void StartTutorial(Tutorial.TutorialType type)
    {
        // A done tutorial returns with no event, so OnTutorialEnded fires once per type until the
        // completed set is reset.
        if (IsComplete(type))
        {
            return;
        }
        Debug.Log("Tutorial: " + type);
        // The tutorial is marked done before the event, so a handler that calls IsComplete, or
        // starts the same tutorial again, finds it finished.
        m_completed.Add(type);
        if (OnTutorialEnded != null)
        {
            OnTutorialEnded(new Tutorial(type));
        }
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
        var completed = new List<object>();
        foreach (var type in m_completed)
        {
            completed.Add(type.ToString());
        }
        return new Dictionary<string, object> { { "Unlocked", unlocked }, { "Completed", completed } };
    }

    public void FromDictionary(Dictionary<string, object> data)
    {
        object list;
        // A save with no Unlocked list counts as a new profile: both sets go back to the defaults,
        // and any Completed list is ignored.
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
        m_completed.Clear();
        object completed;
        // A missing or malformed Completed list leaves no tutorials done rather than the defaults;
        // names that match no TutorialType member are dropped.
        foreach (var name in data.TryGetValue("Completed", out completed) && completed is List<object> ? (List<object>)completed : new List<object>())
        {
            Tutorial.TutorialType type;
            if (Enum.TryParse(Convert.ToString(name), out type))
            {
                m_completed.Add(type);
            }
        }
    }
}
