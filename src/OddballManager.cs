using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine;

/// <summary>
/// The roomies: defined by the game data, owned by the player (kept in the save). Adding and removing
/// one raises the events the perks follow.
/// </summary>
public class OddballManager : MelriLor.Core.Singleton<OddballManager>
{
    public OddballResourceLibrary ResourceLibrary;

    readonly List<Oddball> m_oddballs = new List<Oddball>();

    public event Action<Oddball> OnOddballAdded;
    public event Action<Oddball> OnOddballRemoved;
    public event Action OnOddballProfileLoaded;

    public List<Oddball> Oddballs { get { return m_oddballs; } }

    public OddballPerksManager PerksManager { get { return GetComponent<OddballPerksManager>(); } }

    public void Setup(List<object> table)
    {
        m_oddballs.Clear();
        foreach (var item in table ?? new List<object>())
        {
            var row = item as Dictionary<string, object>;
            if (row != null)
            {
                var data = OddballData.FromRow(row);
                data.Resource = ResourceLibrary != null ? ResourceLibrary.GetDefinition(data.Name) : null;
                m_oddballs.Add(new Oddball(data));
            }
        }
    }

    public Oddball GetOddball(string name)
    {
        return m_oddballs.Find(o => o.Data.Name == name);
    }

    /// <summary>
    /// The roomie of a sector's room, or null.
    /// </summary>
    public Oddball GetOddballForRoom(int generatorListIndex, int topic)
    {
        return m_oddballs.Find(o => o.Data.Environment == generatorListIndex && (int)o.Data.Room == topic);
    }

    public void AddOddball(string name)
    {
        var oddball = GetOddball(name);
        if (oddball != null)
        {
            oddball.NumOwned++;
            if (OnOddballAdded != null)
            {
                OnOddballAdded(oddball);
            }
        }
    }

    public void RemoveOddball(string name)
    {
        var oddball = GetOddball(name);
        if (oddball != null && oddball.NumOwned > 0)
        {
            oddball.NumOwned--;
            // Raised when the last copy goes, as the perks follow the roomie being owned at all.
            if (oddball.NumOwned == 0 && OnOddballRemoved != null)
            {
                OnOddballRemoved(oddball);
            }
        }
    }

    public Dictionary<string, object> ToDictionary()
    {
        var data = new Dictionary<string, object>();
        foreach (var oddball in m_oddballs)
        {
            data[oddball.Data.Name] = oddball.NumOwned;
        }
        return data;
    }

    public void FromDictionary(Dictionary<string, object> data)
    {
        foreach (var oddball in m_oddballs)
        {
            object owned;
            oddball.NumOwned = data.TryGetValue(oddball.Data.Name, out owned) ? JSONTools.ReadInt(owned) : 0;
        }
        if (OnOddballProfileLoaded != null)
        {
            OnOddballProfileLoaded();
        }
    }

    /// <summary>
    /// Sends the player's public state (investors, resets and lifetime earnings, as text) for friends to
    /// see; nothing when no one is logged in.
    /// </summary>
    public IEnumerator UpdateUserState()
    {
        var services = CoreObjectManager.ServiceManager;
        if (services == null || services.GetService<UserService>().CurrentUser == null)
        {
            yield break;
        }
        var game = ClickerGameController.Instance;
        var state = new Dictionary<string, object>
        {
            { "investors", InvestorManager.Instance.LifeTimeInvestorsEarned.ToString(System.Globalization.CultureInfo.InvariantCulture) },
            { "resets", game.LifeTimeResets.ToString(System.Globalization.CultureInfo.InvariantCulture) },
            { "earnings", game.LifeTimeEarnings.ToString(System.Globalization.CultureInfo.InvariantCulture) }
        };
        var op = services.GetService<PublicUserStateService>().SetCurrentUserState(MelriLor.Core.Json.Serialize(state));
        while (!op.IsComplete)
        {
            yield return null;
        }
    }
}
