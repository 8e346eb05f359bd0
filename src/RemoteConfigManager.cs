/*
 * Fetches the remote game config and applies its extra bundles. LoadConfigs starts a request only
 * when the refresh time has passed and no request is in flight; a non-null m_pcubedOperation marks
 * the in-flight request, and each callback clears it. On success the GameData bundle's game_data
 * text becomes the config JSON, and the SpecialEnemy and Sales bundles are processed when present.
 * On failure with a known GameData resource, a payload download starts and the second callback
 * does the same extraction. OnRemoteConfigLoaded then receives the JSON or null, and the next
 * refresh is set 300 s ahead after success or 10 s after failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using MelriLor.PCubed;
using MelriLor.Core;
using MelriLor.PCubed.Services;
using MelriLor.Store;

public class RemoteConfigManager
{
    public Action OnRemoteConfigLoading;
    public Action<string> OnRemoteConfigLoaded;

    /// <summary>
    /// Assigned to the service before every request as the version used when asking for configs.
    /// </summary>
    public const int RemoteConfigAppVersion = 4;

    public const string RemoteConfigResourceName = "GameData";
    public const string SpecialEnemyResourceName = "SpecialEnemy";
    public const string SalesResourceName = "Sales";

    private AsyncPCubedOperation<bool> m_pcubedOperation;
    private float m_nextRefreshTime;

    private const float RefreshTimeSuccess = 300f;      // Seconds
    private const float RefreshTimeFailure = 10f;       // Seconds

    public RemoteConfigManager(TIRPCubedManager pcubedManager)
    {
        m_pcubedOperation = null;
        m_nextRefreshTime = 0;
    }

    public void LoadConfigs()
    {
        if (!CanRefreshConfigs || m_pcubedOperation != null)
        {
            return;
        }
        RemoteConfigService remoteConfigService = CoreObjectManager.ServiceManager.GetService<RemoteConfigService>();
        if (remoteConfigService == null)
        {
            return;
        }

        remoteConfigService.AppVersionForConfigs = RemoteConfigAppVersion;
        m_pcubedOperation = remoteConfigService.RequestLatestConfig(false, OnRemoteConfigDownloaded);
        if (OnRemoteConfigLoading != null)
        {
            OnRemoteConfigLoading();
        }
    }

    public bool CanRefreshConfigs
    {
        // m_nextRefreshTime starts at 0, so the first call may refresh at once.
        get { return Time.realtimeSinceStartup > m_nextRefreshTime; }
    }

    private void OnRemoteConfigDownloaded(bool success)
    {
        m_pcubedOperation = null;

        String remoteConfigJSON = null;

        if (success)
        {
            RemoteConfigService remoteConfigService = CoreObjectManager.ServiceManager.GetService<RemoteConfigService>();
            RemoteConfigResource gameDataResource = remoteConfigService.GetResource(RemoteConfigResourceName);
            if (gameDataResource != null && gameDataResource.Payload != null && gameDataResource.Payload.assetBundle != null)
            {
                // override with GameData Asset bundle.
                TextAsset gameDataAsset = gameDataResource.Payload.assetBundle.LoadAsset<TextAsset>("game_data");
                if (gameDataAsset != null)
                {
                    Log.Debug("RemoteConfigService payload loaded successfully");
                    // The text is copied out before the bundle is unloaded with true, which also
                    // unloads the assets loaded from it.
                    remoteConfigJSON = gameDataAsset.text.Clone().ToString();
                    // The success delay is set only when the text asset exists; otherwise the null
                    // check below applies the failure delay.
                    m_nextRefreshTime = Time.realtimeSinceStartup + RefreshTimeSuccess;
                    gameDataResource.Payload.assetBundle.Unload(true);
                }
            }

            // Load a special asset bundle for the awesome special enemy event
            RemoteConfigResource specialEnemyResource = remoteConfigService.GetResource(SpecialEnemyResourceName);
            if (specialEnemyResource != null && specialEnemyResource.Payload != null && specialEnemyResource.Payload.assetBundle != null)
            {
                Singleton<TIRPCubedManager>.Instance.transform.GetComponent<SpecialEnemyMessageHandler>().ProcessAssetBundle(specialEnemyResource);
            }

            RemoteConfigResource salesResource = remoteConfigService.GetResource(SalesResourceName);
            if (salesResource != null && salesResource.Payload != null && salesResource.Payload.assetBundle != null)
            {
                // Sales are applied whether or not game data JSON was found.
                EnableSales(salesResource.Payload.assetBundle);
            }

        }
        else
        {
            RemoteConfigService remoteConfigService = CoreObjectManager.ServiceManager.GetService<RemoteConfigService>();
            RemoteConfigResource gameDataResource = remoteConfigService.GetResource(RemoteConfigResourceName);
            if (gameDataResource != null)
            {
                // Returns without notifying listeners; OnRemoteConfigPayloadLoaded finishes the
                // work, and setting m_pcubedOperation keeps LoadConfigs refusing until it runs.
                m_pcubedOperation = remoteConfigService.DownloadConfigPayloads(OnRemoteConfigPayloadLoaded);
                return;
            }
        }


        // Also reached on failure when no GameData resource exists, with the JSON still null.
        if (remoteConfigJSON == null)
        {
            Log.Warning("RemoteConfigService failed to download config successfully");
            m_nextRefreshTime = Time.realtimeSinceStartup + RefreshTimeFailure;
        }

        if (OnRemoteConfigLoaded != null)
        {
            // Listeners receive null whenever no config text was obtained.
            OnRemoteConfigLoaded(remoteConfigJSON);
        }
    }

    /// <summary>
    /// The Sales asset is a JSON list of sales with SaleInformation's fields (Expires in UTC); each sale
    /// that has not expired is handed to the store.
    /// </summary>
    private static void EnableSales(AssetBundle bundle)
    {
        TextAsset salesAsset = bundle.LoadAsset<TextAsset>(SalesResourceName);
        // A missing asset gives null, and the loop below then runs over an empty list.
        List<object> sales = salesAsset != null ? Json.Deserialize(salesAsset.text) as List<object> : null;
        // Unloaded as soon as the text has been parsed, since the entries are read from the
        // deserialized objects.
        bundle.Unload(true);
        foreach (Dictionary<string, object> data in sales ?? new List<object>())
        {
            SaleInformation sale = new SaleInformation
            {
                Name = (string)data["Name"],
                Priority = Convert.ToInt64(data["Priority"]),
                Expires = DateTime.Parse((string)data["Expires"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal),
                ProductsIdentifiers = ((List<object>)data["ProductsIdentifiers"]).ConvertAll(Convert.ToString),
                Data = (Dictionary<string, object>)data["Data"]
            };
            // Sales that have already expired are skipped.
            if (sale.Expires > DateTime.UtcNow)
            {
                Singleton<StoreManager>.Instance.EnableSale(sale);
            }
        }
    }

    private void OnRemoteConfigPayloadLoaded(bool success)
    {
        // Clearing the operation lets LoadConfigs start a new request once the refresh time
        // allows.
        m_pcubedOperation = null;

        String remoteConfigJSON = null;

        if (success)
        {
            RemoteConfigService remoteConfigService = CoreObjectManager.ServiceManager.GetService<RemoteConfigService>();
            RemoteConfigResource gameDataResource = remoteConfigService.GetResource(RemoteConfigResourceName);
            if (gameDataResource != null && gameDataResource.Payload != null && gameDataResource.Payload.assetBundle != null)
            {
                // override with GameData Asset bundle.
                TextAsset gameDataAsset = gameDataResource.Payload.assetBundle.LoadAsset<TextAsset>("game_data");
                if (gameDataAsset != null)
                {
                    Log.Debug("RemoteConfigService payload loaded from cache successfully");
                    remoteConfigJSON = gameDataAsset.text.Clone().ToString();
                    gameDataResource.Payload.assetBundle.Unload(true);
                    m_nextRefreshTime = Time.realtimeSinceStartup + RefreshTimeSuccess;
                }
            }
        }

        if (remoteConfigJSON == null)
        {
            Log.Warning("RemoteConfigService failed to load config from cache");
            m_nextRefreshTime = Time.realtimeSinceStartup + RefreshTimeFailure;
        }

        if (OnRemoteConfigLoaded != null)
        {
            OnRemoteConfigLoaded(remoteConfigJSON);
        }
    }
}
