using UnityEngine;

/// <summary>
/// The investors: each gives the bonus share of earnings.
/// </summary>
public class InvestorManager : MonoBehaviour
{
    static InvestorManager s_instance;

    public static InvestorManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<InvestorManager>();
            }
            return s_instance;
        }
    }

    public float Bonus { get; set; }

    double m_lifeTimeInvestorsEarned;

    /// <summary>
    /// Investors the profile has earned in its whole life; kept in the save. A gain counts for the
    /// missions that count mutants, which are the investors here.
    /// </summary>
    public double LifeTimeInvestorsEarned
    {
        get { return m_lifeTimeInvestorsEarned; }
        set
        {
            MissionType.Count(MissionType.Measure.MutantsGained, value - m_lifeTimeInvestorsEarned);
            m_lifeTimeInvestorsEarned = value;
        }
    }
}
