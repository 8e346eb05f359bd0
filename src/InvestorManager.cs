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

    /// <summary>
    /// Investors the profile has earned in its whole life; kept in the save.
    /// </summary>
    public double LifeTimeInvestorsEarned { get; set; }
}
