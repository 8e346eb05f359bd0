using System;
using UnityEngine;

/// <summary>
/// Switches set for this player, from the scene.
/// </summary>
public class UserConfigManager : MelriLor.Core.Singleton<UserConfigManager>
{
    [Serializable]
    public class UserConfig
    {
        public bool EnablePiggybank;
    }

    public UserConfig CurrentConfig = new UserConfig();

}
