using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The generators of every sector, built from the "Generators" table (Sector, Topic, Name, Cost,
/// CostGrowth, Output) with the levels of the "GeneratorLevels" table. Their output is the game's
/// earnings per second.
/// </summary>
public class CurrencyGeneratorManager : MelriLor.Core.Singleton<CurrencyGeneratorManager>
{
    readonly Dictionary<KeyValuePair<int, int>, CurrencyGenerator> m_generators = new Dictionary<KeyValuePair<int, int>, CurrencyGenerator>();

    public event Action<CurrencyGenerator> OnCurrencyGeneratorPurchasedEvent;

    public IEnumerable<CurrencyGenerator> Generators { get { return m_generators.Values; } }

    /// <summary>
    /// Cash per second of all the generators.
    /// </summary>
    public double TotalOutput
    {
        get
        {
            double total = 0;
            foreach (var generator in m_generators.Values)
            {
                total += generator.Output;
            }
            return total;
        }
    }

    public void Setup(List<object> generators, List<object> levelsTable)
    {
        var levels = GeneratorLevel.FromTable(levelsTable);
        m_generators.Clear();
        foreach (var item in generators ?? new List<object>())
        {
            var row = item as Dictionary<string, object>;
            if (row == null)
            {
                continue;
            }
            var topic = (ClickerConstants.TopicType)Enum.Parse(typeof(ClickerConstants.TopicType), row["Topic"].ToString());
            var generator = new CurrencyGenerator(JSONTools.ReadInt(row["Sector"]), topic, row["Name"].ToString(),
                JSONTools.ReadDouble(row["Cost"]), JSONTools.ReadDouble(row["CostGrowth"]), JSONTools.ReadDouble(row["Output"]), levels);
            m_generators[Key(generator.GeneratorListIndex, (int)topic)] = generator;
        }
    }

    static KeyValuePair<int, int> Key(int sector, int room)
    {
        return new KeyValuePair<int, int>(sector, room);
    }

    /// <summary>
    /// The generator of a sector's room, or null while there is none.
    /// </summary>
    public CurrencyGenerator GetGenerator(int sector, int room)
    {
        CurrencyGenerator generator;
        return m_generators.TryGetValue(Key(sector, room), out generator) ? generator : null;
    }

    public void OnGeneratorPurchased(CurrencyGenerator generator, CurrencyGenerator.PurchaseInfo info)
    {
        if (info.IsUnlocked && OnCurrencyGeneratorPurchasedEvent != null)
        {
            OnCurrencyGeneratorPurchasedEvent(generator);
        }
        // Each purchase-more of a bought room puts its reward in the piggy bank.
        if (!info.IsUnlocked)
        {
            PiggybankManager.Instance.AddGold(PiggybankManager.RewardMoment.RoomPerkPurchase, 1, generator);
        }
        ClickerGameController.Instance.SaveableActions++;
    }

    /// <summary>
    /// Recalculates the generators' outputs: each room redraws.
    /// </summary>
    public void Refresh()
    {
        foreach (var generator in m_generators.Values)
        {
            generator.NotifyDataChanged();
        }
    }

    /// <summary>
    /// Wipes every generator back to unbought.
    /// </summary>
    public void ResetData()
    {
        MissionType.Count(MissionType.Measure.Resets, 1);
        foreach (var generator in m_generators.Values)
        {
            generator.ResetData();
        }
    }

    void Update()
    {
        if (ClickerGameController.Instance == null || !ClickerGameController.Instance.GoodToGo)
        {
            return;
        }
        foreach (var generator in m_generators.Values)
        {
            generator.CheckPurchaseable();
        }
    }

    public Dictionary<string, object> ToDictionary()
    {
        var data = new Dictionary<string, object>();
        foreach (var generator in m_generators.Values)
        {
            data[generator.GeneratorListIndex + "_" + generator.ItemTopic] = generator.Count;
        }
        return data;
    }

    public void FromDictionary(Dictionary<string, object> data)
    {
        foreach (var generator in m_generators.Values)
        {
            object count;
            generator.SetCount(data.TryGetValue(generator.GeneratorListIndex + "_" + generator.ItemTopic, out count) ? JSONTools.ReadInt(count) : 0);
        }
    }
}
