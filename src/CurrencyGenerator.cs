using System;
using System.Collections.Generic;

/// <summary>
/// The generator behind a room: bought once, then levelled with "purchase more". Each purchase charges
/// its cost in cash; its output per second feeds the game's earnings.
/// </summary>
public class CurrencyGenerator
{
    public class PurchaseInfo
    {
        /// <summary>
        /// True for the first purchase, which unlocks the room.
        /// </summary>
        public bool IsUnlocked;
        public int Count;
        public double Cost;
    }

    readonly List<GeneratorLevel> m_levels;
    bool m_purchaseable;

    public CurrencyGenerator(int sector, ClickerConstants.TopicType topic, string name, double baseCost, double costGrowth, double baseOutput, List<GeneratorLevel> levels)
    {
        GeneratorListIndex = sector;
        ItemTopic = topic;
        Name = name;
        BaseCost = baseCost;
        CostGrowth = costGrowth;
        BaseOutput = baseOutput;
        m_levels = levels;
        OnPurchasedSound = ClickerSound.roomPurchase;
    }

    public event Action<CurrencyGenerator> OnDataChanged;
    public event Action<CurrencyGenerator> OnDataReset;
    public event Action<CurrencyGenerator, int, int> OnLevelUp;
    public event Action<CurrencyGenerator, PurchaseInfo> OnPurchased;
    public event Action<CurrencyGenerator> OnPurchaseableStateChanged;

    /// <summary>
    /// The sector the generator belongs to.
    /// </summary>
    public int GeneratorListIndex { get; private set; }
    public ClickerConstants.TopicType ItemTopic { get; private set; }
    public string Name { get; private set; }
    public double BaseCost { get; private set; }
    public double CostGrowth { get; private set; }
    public double BaseOutput { get; private set; }
    public ClickerSound OnPurchasedSound { get; private set; }

    /// <summary>
    /// Purchases made; 0 until the room is bought.
    /// </summary>
    public int Count { get; private set; }

    public bool IsPurchased { get { return Count > 0; } }

    /// <summary>
    /// The cost of the next purchase: the base cost grown once per purchase made.
    /// </summary>
    public double Cost { get { return BaseCost * Math.Pow(CostGrowth, Count); } }

    public GeneratorLevel CurrentLevel { get { return LevelFor(Count); } }

    /// <summary>
    /// The level after the current one, or null at the top.
    /// </summary>
    public GeneratorLevel NextLevel
    {
        get
        {
            int index = m_levels.IndexOf(CurrentLevel) + 1;
            return index < m_levels.Count ? m_levels[index] : null;
        }
    }

    /// <summary>
    /// Cash per second: base output per purchase, times the level's multiplier, the coin cloner
    /// multiplier, the room's roomie perks (bonus output and the global room boost) and the investors'
    /// bonus (each investor adds Bonus percent).
    /// </summary>
    public double Output
    {
        get
        {
            if (!IsPurchased)
            {
                return 0;
            }
            var perk = OddballManager.Instance != null ? OddballManager.Instance.PerksManager.GetRoomPerk(GeneratorListIndex, (int)ItemTopic) : null;
            double perkBonus = perk != null ? perk.BonusOutput + perk.BonusUpgrade : 0;
            double cloner = ShopManager.Instance != null ? ShopManager.Instance.CoinClonerMultiplier : 1;
            var investors = InvestorManager.Instance;
            double investorBonus = investors != null ? investors.LifeTimeInvestorsEarned * investors.Bonus / 100 : 0;
            return BaseOutput * Count * CurrentLevel.OutputMultiplier * cloner * (1 + perkBonus) * (1 + investorBonus);
        }
    }

    public bool CanAfford { get { return ClickerGameController.Instance.CurrentCashTotal >= Cost; } }

    GeneratorLevel LevelFor(int count)
    {
        GeneratorLevel level = m_levels[0];
        foreach (var candidate in m_levels)
        {
            if (candidate.Purchases <= count)
            {
                level = candidate;
            }
        }
        return level;
    }

    /// <summary>
    /// Buys the room, if it is not bought yet and the cash is there.
    /// </summary>
    public void Purchase()
    {
        if (!IsPurchased)
        {
            Buy();
        }
    }

    /// <summary>
    /// Buys one more of a bought room, if the cash is there.
    /// </summary>
    public void PurchaseMore()
    {
        if (IsPurchased)
        {
            Buy();
        }
    }

    void Buy()
    {
        double cost = Cost;
        if (!CanAfford)
        {
            return;
        }
        ClickerGameController.Instance.RemoveCash(cost);
        int oldLevel = CurrentLevel.Level;
        Count++;
        var info = new PurchaseInfo { IsUnlocked = Count == 1, Count = Count, Cost = cost };
        if (OnDataChanged != null)
        {
            OnDataChanged(this);
        }
        if (CurrentLevel.Level != oldLevel && OnLevelUp != null)
        {
            OnLevelUp(this, oldLevel, CurrentLevel.Level);
        }
        // Each level past the first is a higher rarity.
        if (CurrentLevel.Level != oldLevel && oldLevel > 0)
        {
            MissionType.Count(MissionType.Measure.RarityUpgrades, 1);
        }
        if (OnPurchased != null)
        {
            OnPurchased(this, info);
        }
        CurrencyGeneratorManager.Instance.OnGeneratorPurchased(this, info);
    }

    /// <summary>
    /// Back to unbought, as a wipe of the sector's data does.
    /// </summary>
    public void ResetData()
    {
        SetCount(0);
        if (OnDataReset != null)
        {
            OnDataReset(this);
        }
    }

    /// <summary>
    /// The purchases a loaded save holds.
    /// </summary>
    public void SetCount(int count)
    {
        Count = count;
        if (OnDataChanged != null)
        {
            OnDataChanged(this);
        }
    }

    /// <summary>
    /// Raises OnPurchaseableStateChanged when the cash the player has crosses the next cost.
    /// </summary>
    public void CheckPurchaseable()
    {
        bool purchaseable = CanAfford;
        if (purchaseable != m_purchaseable)
        {
            m_purchaseable = purchaseable;
            if (OnPurchaseableStateChanged != null)
            {
                OnPurchaseableStateChanged(this);
            }
        }
    }

    /// <summary>
    /// Tells the room to redraw, as after its output changed.
    /// </summary>
    public void NotifyDataChanged()
    {
        if (OnDataChanged != null)
        {
            OnDataChanged(this);
        }
    }
}
