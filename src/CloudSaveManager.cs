using UnityEngine;

/// <summary>
/// Stand-in for the phone's saved-games service (an outside service): showing its screen is only
/// logged, as there is no such screen here.
/// </summary>
public class CloudSaveManager : SingletonInstance<CloudSaveManager>
{
    public void ShowUI()
    {
        Debug.Log("CloudSave: saved games screen");
    }
}
