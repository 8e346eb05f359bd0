using UnityEngine;

/// <summary>
/// The generators that earn the game's cash.
/// </summary>
public class CurrencyGeneratorManager : MonoBehaviour
{
    static CurrencyGeneratorManager s_instance;

    public static CurrencyGeneratorManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<CurrencyGeneratorManager>();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// Recalculates the generators' outputs. No generator is in the build yet: they come with the rooms.
    /// </summary>
    public void Refresh()
    {
    }
}
