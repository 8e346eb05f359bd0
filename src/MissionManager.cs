/*
 * Keeps three mission slots, each with an optional active mission and a time before a new one may
 * appear, and drives them from Update. Each frame, once loading has finished and the missions
 * tutorial is done, slots whose mission is both complete and collected pay gold and start a
 * cooldown, then every empty slot whose cooldown has passed is offered a tutorial mission or else
 * one whose category is not already active. ToDictionary and FromDictionary save and restore the
 * slots, counters and completed one-time names, and MissionsChanged tells the UI to redraw.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

public class MissionManager : MonoBehaviour
{
    /// <summary>
    /// Invoked after Update changes slots, at the end of FromDictionary, and on every assignment to
    /// DoCTA; MissionPopup subscribes to it while enabled.
    /// </summary>
    public System.Action MissionsChanged;

    /// <summary>
    /// Candidate mission generators built in Start; TryMakeNewMissionForSlot draws from them, and a
    /// generator's CanHave returns a new mission or null when it offers none.
    /// </summary>
    private MissionType[] MissionTypes;

    /// <summary>
    /// One slot's state: the mission in it, if any, and the moment after which an empty slot may
    /// receive a new mission.
    /// </summary>
    public class MissionSlot
    {
        public MissionSlot()
        {
            Mission = null;
            // Starting at the current time lets a fresh empty slot be filled on the first eligible
            // Update.
            NextAvailable = DateTime.Now;
        }

        public Mission Mission
        {
            get;
            set;
        }

        public DateTime NextAvailable
        {
            get;
            set;
        }

        public double TimeToNext
        {
            get
            {
                // Seconds left until NextAvailable, clamped at zero: a time 90 seconds ahead gives
                // 90, any past time gives 0.
                double time = NextAvailable.Subtract(DateTime.Now).TotalSeconds;

                if (time > 0)
                {
                    return time;
                }

                return 0;   
            }
        }

        public string TimeToNextText
        {
            get
            {
                return ClickerHelpers.DoubleToTime(TimeToNext);
            }
        }

        /// <summary>
        /// Restores a slot from a dictionary written by Save. Returns false on null input, an
        /// unresolvable type name or a failed construction; with no Mission entry or no Type key
        /// the slot keeps its current mission and still returns true.
        /// </summary>
        public bool LoadSlot(Dictionary<string, object> slot)
        {
            if (slot == null)
            {
                return false;
            }

            object value = null;

            if (slot.TryGetValue("NextAvailable", out value))
            {
                // Going through the string form accepts either a stored DateTime or a parseable
                // date string.
                string str = Convert.ToString(value);
                NextAvailable = Convert.ToDateTime(str);
            }
            else
            {
                NextAvailable = DateTime.Now;
            }

            object obj = null;
            if (slot.TryGetValue("Mission", out obj))
            {
                Dictionary<string, object> missionDictionary = obj as Dictionary<string, object>;

                if (missionDictionary != null)
                {
                    try
                    {
                        object missionTypeObj = null;

                        if (missionDictionary.TryGetValue("Type", out missionTypeObj))
                        {
                            string missionType = Convert.ToString(missionTypeObj);

                            // The name comes from Mission.AddCommonDictionary, so the mission
                            // class must be resolvable from that short name alone.
                            Type type = Type.GetType(missionType);
                            if (type == null)
                            {
                                return false;
                            }

                            Type dictType = typeof(Dictionary<string, object>);

                            Type[] types = new Type[1] { dictType };
                            // The saved class needs a public constructor taking a
                            // Dictionary<string, object>; if none exists the Invoke below fails
                            // inside its try and the load returns false.
                            var constructor = type.GetConstructor(types);

                            Mission loadedMission = null;

                            object[] args = new object[1] { missionDictionary };

                            try
                            {
                                loadedMission = constructor.Invoke(args) as Mission;
                            }
                            catch (Exception e)
                            {
                                MelriLor.Core.Log.Error("Invoking mission constructor failed: \n" + e.ToString());
                                return false;
                            }

                            if (loadedMission != null)
                            {
                                Mission = loadedMission;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        MelriLor.Core.Log.Error(e.ToString());
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes NextAvailable always and Mission only when the slot holds one, which LoadSlot
        /// mirrors on the way back.
        /// </summary>
        public Dictionary<string, object> Save()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            if (Mission != null)
            {
                dict.Add("Mission", Mission.ToDictionary());
            }
            dict.Add("NextAvailable", NextAvailable);
            return dict;
        }

        public void ResetTimerDebug()
        {
            // Puts the cooldown ten seconds ahead, so an empty slot is refilled shortly
            // afterwards.
            NextAvailable = DateTime.Now.AddSeconds(10);
        }
    }

    /// <summary>
    /// Slot count; Start, ToDictionary and FromDictionary each handle exactly three slots by fixed
    /// index, so they must change together with this value.
    /// </summary>
    public static readonly int MAX_MISSIONS = 3;
    private MissionSlot[] ActiveMissions;

    /// <summary>
    /// Names of one-time missions already done; saved as dictionary keys and merged in on load.
    /// </summary>
    public List<string> CompletedOneTimeMissions = new List<string>();

    public int MissionsCompleted{ get; set; }

    bool _doCta;

    /// <summary>
    /// Call-to-action flag: set when a mission completes or a new one appears, cleared by
    /// MissionPopup.LaunchPopup. Every assignment, even of the same value, fires MissionsChanged.
    /// </summary>
    public bool DoCTA
    {
        get
        {
            return _doCta;
        }

        set
        {
            _doCta = value;
            if (MissionsChanged != null)
            {
                MissionsChanged();
            }
        }
    }
    void Start()
    {
        // MakeMineMutantsType appears twice, once as a TUTORIAL and once as an UNLOCK generator,
        // so it can be offered in either pass of TryMakeNewMissionForSlot.
        MissionTypes = new MissionType[]
        {
            //Tutorial (start)
            new BunkerBuildType(this, MissionType.MissionCategory.TUTORIAL),
            new PressItAgainType(this, MissionType.MissionCategory.TUTORIAL),
            new ConquerType(this, MissionType.MissionCategory.TUTORIAL),
            new CashMoneyType(this, MissionType.MissionCategory.TUTORIAL), 
            new MakeMineMutantsType(this, MissionType.MissionCategory.TUTORIAL),
            //Mutant
            new HighConversionType(this, MissionType.MissionCategory.MUTANTS),
            new HumanitarianType(this, MissionType.MissionCategory.MUTANTS), 
            //IVI
            new BleepBorpBoomType(this, MissionType.MissionCategory.IVI),
            new ChargeItUpType(this, MissionType.MissionCategory.IVI),
            //PEST
            new GoldenPestType(this, MissionType.MissionCategory.PEST),
            new PestProblemType(this, MissionType.MissionCategory.PEST),
            new ClearThemOutType(this, MissionType.MissionCategory.PEST),
            //RESET
            new PressItType(this, MissionType.MissionCategory.RESET),
            //Roomie
            new MovingInType(this, MissionType.MissionCategory.ROOMIE),
            //TAPPING
            new IncidentalType(this, MissionType.MissionCategory.TAPPING),
            new RedecoratingType(this, MissionType.MissionCategory.TAPPING),
            //UNLOCK
            new UpgradeToRarityType(this, MissionType.MissionCategory.UNLOCK),
            new MakeMineMutantsType(this, MissionType.MissionCategory.UNLOCK),
            new PerkedUpType(this, MissionType.MissionCategory.UNLOCK),
            new RoomToMoveType(this, MissionType.MissionCategory.UNLOCK)
        };

        // The slots exist only after Start, so FromDictionary, ToDictionary and the slot accessors
        // depend on Start having run first.
        ActiveMissions = new MissionSlot[MAX_MISSIONS];

        ActiveMissions[0] = new MissionSlot();
        ActiveMissions[1] = new MissionSlot();
        ActiveMissions[2] = new MissionSlot();
    }

    /// <summary>
    /// The keys here are the ones FromDictionary reads back; DoCTA is saved so a pending
    /// call-to-action survives a reload.
    /// </summary>
    public Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();

        dictionary.Add("Slot1", ActiveMissions[0].Save());
        dictionary.Add("Slot2", ActiveMissions[1].Save());
        dictionary.Add("Slot3", ActiveMissions[2].Save());
        dictionary.Add("MissionsCompleted", MissionsCompleted);
        dictionary.Add("CompletedOneTimeMissions", SaveCompletedOneTimeMissions());
        dictionary.Add("DoCTA", DoCTA);

        return dictionary;
    }

    /// <summary>
    /// Returns null for an index outside 0 to 2 rather than throwing; MissionPopulator.Populate
    /// logs an error when given null.
    /// </summary>
    public MissionSlot GetMissionSlot(int slot)
    {
        if (slot < 0 || slot >= ActiveMissions.Length)
        {
            return null;
        }

        return ActiveMissions[slot];
    }

    /// <summary>
    /// Cooldown grows with experience: up to 10 completed missions gives one hour, 11 to 30 gives
    /// three, more than 30 gives six, the later check overriding the earlier. For example 31
    /// completions yields now plus six hours.
    /// </summary>
    public DateTime GetNewTimeToNext()
    {
        int hours = 1;

        if (MissionsCompleted > 10)
        {
            hours = 3;
        }

        if (MissionsCompleted > 30)
        {
            hours = 6;
        }

        return DateTime.Now.AddHours(hours);
    }

    public int GetNumMissionSlots()
    {
        return ActiveMissions.Length;
    }

    /// <summary>
    /// Each key is optional. LoadSlot results are ignored, so a slot that fails to load keeps its
    /// earlier state. Setting DoCTA fires MissionsChanged once and the explicit call below fires it
    /// again; ready is set last so Update starts only after loading.
    /// </summary>
    public void FromDictionary(Dictionary<string, object> dict)
    {
        if (dict == null)
        {
            return;
        }

        object value = null;

        if (dict.TryGetValue("Slot1", out value))
        {
            ActiveMissions[0].LoadSlot(value as Dictionary<string, object>);
        }

        if (dict.TryGetValue("Slot2", out value))
        {
            ActiveMissions[1].LoadSlot(value as Dictionary<string, object>);
        }

        if (dict.TryGetValue("Slot3", out value))
        {
            ActiveMissions[2].LoadSlot(value as Dictionary<string, object>);
        }

        if (dict.TryGetValue("MissionsCompleted", out value))
        {
            MissionsCompleted = Convert.ToInt32(value);
        }

        if (dict.TryGetValue("CompletedOneTimeMissions", out value))
        {
            LoadCompletedOneTimeMissions(value as Dictionary<string, object>);
        }

        if (dict.TryGetValue("DoCTA", out value))
        {
            DoCTA = Convert.ToBoolean(value);
        }

        if (MissionsChanged != null)
        {
            MissionsChanged();
        }

        ready = true;
    }

    /// <summary>
    /// Merges saved names into the current list without clearing it; only the keys are read, and
    /// names already present are skipped.
    /// </summary>
    void LoadCompletedOneTimeMissions(Dictionary<string, object> dict)
    {
        if (dict == null)
        {
            return;
        }

        foreach (string s in dict.Keys)
        {
            if (CompletedOneTimeMissions.Contains(s))
            {
                continue;
            }

            CompletedOneTimeMissions.Add(s);
        }
    }

    /// <summary>
    /// Stores each name once as a key with the value "1", so duplicates in the list collapse to one
    /// entry.
    /// </summary>
    Dictionary<string, object> SaveCompletedOneTimeMissions()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();

        for (int i = 0; i < CompletedOneTimeMissions.Count; ++i)
        {
            if (!dict.ContainsKey(CompletedOneTimeMissions[i]))
            {
                dict.Add(CompletedOneTimeMissions[i], "1");
            }
        }

        return dict;
    }

    public void ResetTimersDebug()
    {
        for (int i = 0; i < ActiveMissions.Length; ++i)
        {
            ActiveMissions[i].ResetTimerDebug();
        }
    }
    /// <summary>
    /// Cached on first access through FindObjectOfType; if no MissionManager is in the scene it
    /// stays null and the search repeats on the next access.
    /// </summary>
    static MissionManager s_instance;

    public static MissionManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<MissionManager>();
            }

            return s_instance;
        }
    }

    /// <summary>
    /// The two passes run in this order so a slot emptied by a completion already has its new
    /// cooldown when the refill pass checks it, and is therefore not refilled in the same frame.
    /// </summary>
    void Update()
    {
        if (!ready)
        {
            return;
        }

        if (!TutorialManager.Instance.IsComplete(Tutorial.TutorialType.Missions))
        {
            return;
        }

        bool didStuff = false;

        bool newMission = false;

        for (int slot = 0; slot < MAX_MISSIONS; ++slot)
        {
            if (CheckForCompletion(slot))
            {
                didStuff = true;
            }
        }

        for (int slot = 0; slot < MAX_MISSIONS; ++slot)
        {
            if (TryMakeNewMissionForSlot(slot))
            {
                newMission = true;
                didStuff = true;
            }
        }

        // A new mission raises the call-to-action; its setter already fires MissionsChanged, and
        // the block below fires it once more.
        if (newMission)
        {
            DoCTA = true;
        }

        if (newMission || didStuff)
        {
            if (MissionsChanged != null)
            {
                MissionsChanged();
            }
        }
    }

    /// <summary>
    /// Pays out only when the mission is both complete and collected, that is after the player
    /// pressed collect in MissionPopulator. It grants the gold, empties the slot, counts the
    /// completion, starts the cooldown from the updated count and reports the gain to analytics.
    /// </summary>
    bool CheckForCompletion(int slot)
    {
        Mission m = ActiveMissions[slot].Mission;

        if (m == null)
        {
            return false;
        }

        if (!m.Complete || !m.Collected)
        {
            return false;
        }

        Debug.Log("Completed mission awarding" + m.GoldReward.ToString() + " gold");

        ClickerGameController.Instance.AddGold(m.GoldReward);

        ActiveMissions[slot].Mission = null;

        // Incremented before GetNewTimeToNext so the cooldown uses the new total: going from 10 to
        // 11 completions already gives three hours.
        MissionsCompleted++;

        ActiveMissions[slot].NextAvailable = GetNewTimeToNext();
        ClickerAnalytics.Instance.ReportCurrencyGained(m.GoldReward, "MISSIONS", "Gold");
        return true;
    }

    /// <summary>
    /// Keeps a newly drawn non-tutorial mission from sharing a category with any mission already
    /// sitting in a slot.
    /// </summary>
    bool MissionCategoryAlreadyExists(MissionType.MissionCategory category)
    {
        for (int i = 0; i < ActiveMissions.Length; ++i)
        {
            if (ActiveMissions[i].Mission == null)
            {
                continue;
            }

            if (ActiveMissions[i].Mission.Category == category)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Fills an empty slot whose cooldown has passed. Tutorial generators are tried first, in the
    /// order Shuffle leaves them, and the first whose CanHave returns a mission wins; only if none
    /// does are the other generators tried, limited to categories not already in a slot. Returns
    /// false when nothing qualifies, so the slot is tried again next frame.
    /// </summary>
    bool TryMakeNewMissionForSlot(int slot)
    {
        if (ActiveMissions[slot].Mission != null)
        {
            return false;
        }

        if (ActiveMissions[slot].TimeToNext > 0)
        {
            return false;
        }

        List<int> tutorialMissions = new List<int>();

        for (int i = 0; i < MissionTypes.Length; ++i)
        {
            if (MissionTypes[i].Category == MissionType.MissionCategory.TUTORIAL)
            {
                tutorialMissions.Add(i);
            }
        }

        tutorialMissions.Shuffle();

        for (int i = 0; i < tutorialMissions.Count; ++i)
        {
            Mission m = MissionTypes[tutorialMissions[i]].CanHave();

            if (m == null)
            {
                continue;
            }

            ActiveMissions[slot].Mission = m;
            return true;
        }

        List<int> normalMissions = new List<int>();

        for (int i = 0; i < MissionTypes.Length; ++i)
        {
            if (MissionTypes[i].Category == MissionType.MissionCategory.TUTORIAL)
            {
                continue;
            }

            if (MissionCategoryAlreadyExists(MissionTypes[i].Category))
            {
                continue;
            }

            normalMissions.Add(i);
        }

        normalMissions.Shuffle();

        for (int i = 0; i < normalMissions.Count; ++i)
        {
            Mission m = MissionTypes[normalMissions[i]].CanHave();

            if (m == null)
            {
                continue;
            }

            ActiveMissions[slot].Mission = m;
            return true;
        }

        return false;
    }
    /// <summary>
    /// False until FromDictionary finishes or Wait sees GoodToGo; Update does nothing before then.
    /// </summary>
    bool ready = false;

    /// <summary>
    /// Another way to become ready besides FromDictionary: starts a coroutine that sets ready once
    /// ClickerGameController reports GoodToGo.
    /// </summary>
    public void WaitForReady()
    {
        StartCoroutine(Wait()); 
    }

    IEnumerator Wait()
    {
        yield return new WaitUntil(
            delegate()
            {
                return ClickerGameController.Instance.GoodToGo == true;
            });
        ready = true;
    }

    /// <summary>
    /// Looks only at empty slots whose cooldown ends in the future and outputs the latest end time;
    /// when no such slot exists it outputs the current time and returns false. Filled slots are
    /// skipped because their NextAvailable does not apply while they hold a mission.
    /// </summary>
    public bool GetLastNewMissionTime(out DateTime time)
    {
        DateTime lastEnd = DateTime.Now;

        bool someMissionClocksRunning = false;

        for (int i = 0; i < ActiveMissions.Length; ++i)
        {
            if (ActiveMissions[i] == null || ActiveMissions[i].Mission != null)
            {
                continue;
            }

            if (ActiveMissions[i].NextAvailable.CompareTo(lastEnd) > 0)
            {
                someMissionClocksRunning = true;
                lastEnd = ActiveMissions[i].NextAvailable;
            }
        }

        time = lastEnd;
        return someMissionClocksRunning;
    }    
}
