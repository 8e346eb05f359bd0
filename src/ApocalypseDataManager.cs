using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's apocalypses; a share card is dressed from one apocalypse's data.
/// </summary>
public class ApocalypseDataManager : MelriLor.Core.Singleton<ApocalypseDataManager>
{
    /// <summary>
    /// One apocalypse: its place in the list, its name and its share card layers and texts.
    /// </summary>
    public class ApocalypseData
    {
        public int Index;
        public string Name;
        public SocialShareData LoadedShareData;
    }

    public List<ApocalypseData> Apocalypses = new List<ApocalypseData>();

    /// <summary>
    /// The apocalypse of a doomsday: while a timed event is open, the one its doomsdaySpecifics names;
    /// otherwise one at random of those that no timed event names.
    /// </summary>
    public ApocalypseData GetApocalypse()
    {
        var timeLock = TimeLockManager.Instance;
        var timedEvent = timeLock != null ? timeLock.GetCurrentTimedEvent() : null;
        if (timedEvent != null)
        {
            return Apocalypses.Find(a => a.Name == timedEvent.doomsdaySpecifics.Name);
        }
        return Apocalypses.FindAll(a => timeLock == null || Array.FindIndex(timeLock.events, e => e.doomsdaySpecifics.Name == a.Name) < 0).GetRandom();
    }
}
