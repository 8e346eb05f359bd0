using UnityEngine;

/// <summary>
/// The colour scheme of a button.
/// </summary>
public class ClickerButtonColor : MonoBehaviour
{
}
