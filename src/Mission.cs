/*
 * Base class for a mission held in a mission slot: it carries the category, gold reward and the
 * complete, collected and new flags, and subclasses supply the texts and their own serialisation.
 * A subclass marks the goal done through SetCompleted, the player then calls Collect, and
 * MissionManager pays out only once both flags are set. AddCommonDictionary writes the shared
 * fields and the dictionary constructor reads the same keys back, so the two must stay in step.
 */
using System;
using System.Collections.Generic;

public abstract class Mission
{
    protected MissionType.MissionCategory m_category;
    private bool _complete;
    private bool _collected;
    private bool _newMission;

    public abstract string GetDescription();
    public abstract string GetTitle();
    public abstract string GetProgress();
    public abstract Dictionary<string, object> ToDictionary();

    public Mission(MissionType.MissionCategory category, int reward, bool complete)
    {
        m_category = category;
        Complete = complete;
        GoldReward = reward;
        NewMission = true;
    }

    /// <summary>
    /// Every key is optional; a missing one leaves its field at the default, so here NewMission
    /// stays false rather than true as in the other constructor.
    /// </summary>
    public Mission(Dictionary<string, object> dict)
    {
        object value = null;

        if (dict.TryGetValue("Category", out value))
        {
            Category = (MissionType.MissionCategory)Convert.ToInt32(value);
        }

        if (dict.TryGetValue("Complete", out value))
        {
            Complete = Convert.ToBoolean(value);
        }

        if (dict.TryGetValue("GoldReward", out value))
        {
            GoldReward = Convert.ToInt32(value);
        }

        if (dict.TryGetValue("NewMission", out value))
        {
            NewMission = Convert.ToBoolean(value);
        }
    }

    public MissionType.MissionCategory Category
    {
        get { return m_category; }
        private set { m_category = value; }
    }

    public bool Complete
    {
        get
        {
            return _complete;
        }

        private set
        {
            _complete = value;
        }
    }
    /// <summary>
    /// Also raises MissionManager's call-to-action flag, whose setter fires MissionsChanged so
    /// listeners redraw.
    /// </summary>
    protected void SetCompleted()
    {
        Complete = true;
        MissionManager.Instance.DoCTA = true;
    }

    public bool Collected
    {
        get { return _collected; }
        protected set { _collected = value; }
    }

    public bool NewMission
    {
        get { return _newMission; }
        set { _newMission = value; }
    }

    /// <summary>
    /// Has an effect only on a completed mission, and a second call changes nothing.
    /// </summary>
    public void Collect()
    {
        if (!Collected && Complete)
        {
            Collected = true;
        }
    }

    public int GoldReward
    {
        get;
        protected set;
    }

    protected void AddCommonDictionary(Dictionary<string, object> dict)
    {
        dict.Add("Category", (int)Category);
        dict.Add("Complete", Complete);
        dict.Add("GoldReward", GoldReward);
        // Holds the short class name, which MissionSlot.LoadSlot resolves with Type.GetType to
        // pick the constructor on load.
        dict.Add("Type", GetType().Name);
        dict.Add("NewMission", NewMission);
    }
}
