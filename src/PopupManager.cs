using UnityEngine;

/// <summary>
/// Finds the game's popups by name.
/// </summary>
public class PopupManager : SingletonInstance<PopupManager>
{
    public Popup[] Popups = new Popup[0];

    /// <summary>
    /// The popup whose object has this name, or null.
    /// </summary>
    public Popup Get(string name)
    {
        return System.Array.Find(Popups, p => p.gameObject.name == name);
    }
}
