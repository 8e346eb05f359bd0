using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The investors: each gives the bonus share of earnings. One investor comes with each
/// EarningsPerInvestor of lifetime earnings (the "Investors" table).
/// </summary>
public class InvestorManager : MelriLor.Core.Singleton<InvestorManager>
{
    double m_earningsPerInvestor;

    public float Bonus { get; set; }

    double m_lifeTimeInvestorsEarned;

    /// <summary>
    /// Investors the profile has earned in its whole life; kept in the save. A gain counts for the
    /// missions that count mutants, which are the investors here; the rooms redraw with their bonus.
    /// </summary>
    public double LifeTimeInvestorsEarned
    {
        get { return m_lifeTimeInvestorsEarned; }
        set
        {
            MissionType.Count(MissionType.Measure.MutantsGained, value - m_lifeTimeInvestorsEarned);
            m_lifeTimeInvestorsEarned = value;
            if (CurrencyGeneratorManager.Instance != null)
            {
                CurrencyGeneratorManager.Instance.Refresh();
            }
        }
    }

    /// <summary>
    /// The investors a restart would bring: one per EarningsPerInvestor of lifetime earnings, less
    /// those already earned.
    /// </summary>
    public double InvestorsGainedOnRestart
    {
        get
        {
            if (m_earningsPerInvestor <= 0)
            {
                return 0;
            }
            return Math.Max(0, Math.Floor(ClickerGameController.Instance.LifeTimeEarnings / m_earningsPerInvestor) - LifeTimeInvestorsEarned);
        }
    }

    /// <summary>
    /// Reads the "Investors" table (Key, Value).
    /// </summary>
    public void Setup(List<object> table)
    {
        foreach (var item in table ?? new List<object>())
        {
            var row = item as Dictionary<string, object>;
            if (row != null && Convert.ToString(row["Key"]) == "EarningsPerInvestor")
            {
                m_earningsPerInvestor = JSONTools.ReadDouble(row["Value"]);
            }
        }
    }
}
