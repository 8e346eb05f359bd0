using UnityEngine;

/// <summary>
/// The sound a button plays when tapped.
/// </summary>
public class ClickerButtonSound : MonoBehaviour
{
    public ClickerSound sound = ClickerSound.selection;
}
