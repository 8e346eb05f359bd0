using System.Collections.Generic;
using MelriLor.PCubed.Services;
using UnityEngine;

/// <summary>
/// Keeps the texts of the special enemy event's bundle, by asset name, for the event to read.
/// </summary>
public class SpecialEnemyMessageHandler : MonoBehaviour
{
    public Dictionary<string, string> Assets { get; private set; }

    public void ProcessAssetBundle(RemoteConfigResource resource)
    {
        var bundle = resource.Payload.assetBundle;
        Assets = new Dictionary<string, string>();
        foreach (var asset in bundle.LoadAllAssets())
        {
            var text = asset as TextAsset;
            if (text != null)
            {
                Assets[text.name] = text.text;
            }
        }
        bundle.Unload(true);
        Debug.Log(string.Format("SpecialEnemy: {0} assets from version {1}", Assets.Count, resource.Version));
    }
}
