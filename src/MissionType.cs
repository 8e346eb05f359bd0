using System;
using System.Collections.Generic;

/// <summary>
/// A kind of mission the manager can offer: what its mission counts and its texts, with its target and
/// gold reward from the "Missions" table (Type, Category, Target, GoldReward). A kind with no row for
/// its category is never offered. A kind is offered while no slot holds its mission; a tutorial kind
/// once completed is never offered again. The missions count from the moment they are offered: the
/// game's events reach them through Count.
/// </summary>
public abstract class MissionType
{
    public enum MissionCategory
    {
        TUTORIAL,
        MUTANTS,
        IVI,
        PEST,
        RESET,
        ROOMIE,
        TAPPING,
        UNLOCK
    }

    /// <summary>
    /// What a mission counts. The mutants are the investors of this build; the pests are the rooms'
    /// incidents; a reset is a wipe of the rooms.
    /// </summary>
    public enum Measure
    {
        RoomsBought,
        PurchaseMoreTaps,
        RarityUpgrades,
        CashEarned,
        MutantsGained,
        RoomiesMovedIn,
        PerksGained,
        DroneTaps,
        DronesShot,
        IncidentsStarted,
        IncidentsEnded,
        GoldenIncidentsEnded,
        IncidentTaps,
        Resets
    }

    static MissionManager s_listening;

    readonly MissionManager m_manager;

    public MissionType(MissionManager manager, MissionCategory category)
    {
        m_manager = manager;
        Category = category;
        Listen(manager);
    }

    public MissionCategory Category { get; private set; }

    /// <summary>
    /// What the mission counts, its title, and its description ({0} is the target).
    /// </summary>
    protected Measure Counts { get; set; }
    protected string Title { get; set; }
    protected string Description { get; set; }

    /// <summary>
    /// A new mission of this kind, or null when it may not be offered now.
    /// </summary>
    public virtual Mission CanHave()
    {
        string name = GetType().Name;
        if (Category == MissionCategory.TUTORIAL && m_manager.CompletedOneTimeMissions.Contains(name))
        {
            return null;
        }
        for (int i = 0; i < m_manager.GetNumMissionSlots(); ++i)
        {
            CountMission active = m_manager.GetMissionSlot(i).Mission as CountMission;
            if (active != null && active.Source == name)
            {
                return null;
            }
        }
        Dictionary<string, object> row = FindRow(name);
        if (row == null)
        {
            return null;
        }
        return new CountMission(Category, JSONTools.ReadInt(row["GoldReward"]), name, Counts, JSONTools.ReadDouble(row["Target"]), Title, Description);
    }

    Dictionary<string, object> FindRow(string name)
    {
        List<object> table;
        if (!GameLoader.Instance.GameConfigData.TryGetValue("Missions", out table))
        {
            return null;
        }
        foreach (var item in table)
        {
            var row = item as Dictionary<string, object>;
            if (row != null && Convert.ToString(row["Type"]) == name && Convert.ToString(row["Category"]) == Category.ToString())
            {
                return row;
            }
        }
        return null;
    }

    /// <summary>
    /// Adds the amount to every mission in the slots that counts this measure; an amount of 0 or less
    /// counts nothing.
    /// </summary>
    public static void Count(Measure measure, double amount)
    {
        MissionManager manager = MissionManager.Instance;
        if (manager == null || amount <= 0)
        {
            return;
        }
        bool counted = false;
        for (int i = 0; i < manager.GetNumMissionSlots(); ++i)
        {
            CountMission mission = manager.GetMissionSlot(i).Mission as CountMission;
            if (mission != null && mission.Add(measure, amount))
            {
                counted = true;
            }
        }
        // The popup shows the new progress.
        if (counted && manager.MissionsChanged != null)
        {
            manager.MissionsChanged();
        }
    }

    /// <summary>
    /// The game events that have one: the first kind a manager builds hooks them for all kinds.
    /// </summary>
    static void Listen(MissionManager manager)
    {
        if (s_listening == manager)
        {
            return;
        }
        s_listening = manager;
        CurrencyGeneratorManager.Instance.OnCurrencyGeneratorPurchasedEvent += generator => Count(Measure.RoomsBought, 1);
        OddballManager.Instance.OnOddballAdded += oddball => Count(Measure.RoomiesMovedIn, 1);
        OddballManager.Instance.PerksManager.OnPerkAdded += (perks, oddball) => Count(Measure.PerksGained, 1);
        foreach (Room room in Sector.Instance.Rooms)
        {
            Room incidentRoom = room;
            room.RoomIncident.OnIncidentStarted += () => Count(Measure.IncidentsStarted, 1);
            room.RoomIncident.OnIncidentEnded += () =>
            {
                Count(Measure.IncidentsEnded, 1);
                // A golden pest: an incident ended in a room of Gold rarity or better.
                if (incidentRoom.Controller != null && incidentRoom.Controller.CurrentLevel.Rarity >= ClickerConstants.Rarity.Gold)
                {
                    Count(Measure.GoldenIncidentsEnded, 1);
                }
            };
        }
    }
}
