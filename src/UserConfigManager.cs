using System;
using UnityEngine;

/// <summary>
/// Switches set for this player, from the scene.
/// </summary>
public class UserConfigManager : MonoBehaviour
{
    [Serializable]
    public class UserConfig
    {
        public bool EnablePiggybank;
    }

    static UserConfigManager s_instance;

    public UserConfig CurrentConfig = new UserConfig();

    public static UserConfigManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<UserConfigManager>();
            }
            return s_instance;
        }
    }
}
