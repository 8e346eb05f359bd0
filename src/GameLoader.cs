using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Store;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

// Loads and initialises the game but keeps the loading screen on and awaits any external event

public class GameLoader : Singleton<GameLoader>
{
    //Internal
    bool m_dataLoaded = false;
    GameLoadPhase m_loadPhase;
    Dictionary<string, List<object>> m_gameConfigData;

    string m_remoteConfigJson;
    bool m_remoteConfigDataLoaded;

    //Inspector fields
    [SerializeField] bool m_sceneLoaded;
    [SerializeField]
    GameObject[] m_loadingObjectsToBeDisabled = new GameObject[0];

    //-Accessors-
    public GameLoadPhase LoadPhase
    {
        get { return m_loadPhase; }
        private set
        {
            // The loading objects are toggled only when the phase actually changes, so repeated
            // refreshes with the same phase do no work.
            if (m_loadPhase != value)
            {
                m_loadPhase = value;

                //Manage resources etc.
                foreach (GameObject go in m_loadingObjectsToBeDisabled)
                {
                    go.SetActive(m_loadPhase != GameLoadPhase.GameReady);
                }
            }
        }
    }

    public Dictionary<string, List<object>> GameConfigData
    {
        get { return m_gameConfigData; }
    }

    //-Functions-
    void Awake()
    {
        // A second loader disables its loading children and removes itself, leaving the existing
        // instance in charge.
        if (Instance != null && Instance != this)
        {
            foreach (Transform t in transform) { t.gameObject.SetActive(false); }
            Destroy(gameObject);
            enabled = false;
            return;
        }

        //Activate all our loading GO
        foreach (Transform t in transform) { t.gameObject.SetActive(true); }
    }

    IEnumerator Start()
    {
        // Waiting one frame lets other objects finish their own Awake and Start before data is
        // loaded.
        yield return null; //Ensure all timers are synced
        GetLocalParseData(); //Load local Parsedata so the localizationmanager can initialise

        //Initialise Localization manager to default language
        string loc = LocalizationManager.Instance.DefaultLocalization;
        // The key is the literal prefix plus the default localisation code, so a code of "en"
        // looks up "Localizations_en"; a null code is rejected on the next line before the lookup.
        string localizationKey = "Localizations_" + loc; //2-char code -> full parsedata fieldname

        if (loc != null && m_gameConfigData.ContainsKey(localizationKey))
        {
            LocalizationManager.Instance.Setup(m_gameConfigData[localizationKey]);
        }

        // The local table is dropped once localisation is set up; LoadOnlineData rebuilds it from
        // the remote JSON or the bundled file, so GameConfigData is null between these steps.
        m_gameConfigData = null;

        StartCoroutine(LoadOnlineData());
        yield return null;
        StartCoroutine(LoadScene());
    }

    IEnumerator LoadScene()
    {
        AdvertisingManager.mLog("LoadScene-" + m_sceneLoaded.ToString());
        if (!m_sceneLoaded)
        {
            // The Game scene is added alongside the loader's scene so this object and its loading
            // screen stay alive.
            yield return SceneManager.LoadSceneAsync("Game", LoadSceneMode.Additive);
        }
        AdvertisingManager.mLog("LoadScene-2");
        m_sceneLoaded = true;
        RefreshLoadingState();
    }

    IEnumerator LoadOnlineData()
    {
        Singleton<TIRPCubedManager>.Instance.Connect();
        yield return StartCoroutine(Singleton<TIRPCubedManager>.Instance.WaitForPCubedConnection());
        Singleton<TIRPCubedManager>.Instance.LoginToPCubed(null);
        Singleton<TIRPCubedManager>.Instance.RemoteConfigManager.OnRemoteConfigLoaded += OnRemoteConfigLoaded;
        Singleton<TIRPCubedManager>.Instance.RemoteConfigManager.LoadConfigs();
        yield return new WaitUntil(() => m_remoteConfigDataLoaded);

        Log.Debug("Loading game data from server");
        // m_remoteConfigJson is only set by OnRemoteConfigLoaded; if it is still empty here, the
        // bundled game_data is parsed again so GameConfigData is never left null.
        if (string.IsNullOrEmpty(m_remoteConfigJson)) //Fall back option should the web request fail
        {
            GetLocalParseData();
        }
        else
        {
            Log.Debug("Loading data from PCubed");
            LoadJSONData(m_remoteConfigJson);
            // The stored InitialData entry is removed only after remote data has been parsed.
            if (KeyValueStorage.Contains("InitialData")) { KeyValueStorage.Remove("InitialData"); }
        }

        Singleton<StoreManager>.Instance.UpdateCatalogue(false);

        // The data flag is set after the catalogue refresh, so the loading objects stay active
        // until both are done.
        m_dataLoaded = true;
        AdvertisingManager.mLog("LoadOnlineData complete");
        RefreshLoadingState();
    }

    void OnRemoteConfigLoaded(string remoteConfigJson)
    {
        m_remoteConfigDataLoaded = true;
        m_remoteConfigJson = remoteConfigJson;
    }

    void GetLocalParseData()
    {
        Log.Debug("Loading data from file");

        TextAsset txt = Resources.Load("game_data") as TextAsset; //Ensure file is in assets folder

        LoadJSONData(txt.text);

        Resources.UnloadAsset(txt);
    }


    void LoadJSONData(string json)
    {
        Dictionary<string, object> root = Json.Deserialize(json) as Dictionary<string, object>;

        List<object> parseData = root["results"] as List<object>;
        m_gameConfigData = new Dictionary<string, List<object>>();

        foreach (Dictionary<string, object> parseConfig in parseData)
        {
            List<object> configData = new List<object>();
            List<object> pattern = parseConfig["pattern"] as List<object>;

            //Create a seperate lookup table for each ingame config type, and then one big one to hold them all. 

            if (pattern.Count > 0)
            {
                List<object> headers = pattern[0] as List<object>;

                // Row 0 of each pattern holds the column names; data rows start at 1.
                for (int pattIdx = 1; pattIdx < pattern.Count; pattIdx++) //Iterate through the rows
                {
                    List<object> rawData = pattern[pattIdx] as List<object>; //Each config file

                    Dictionary<string, object> configFile = new Dictionary<string, object>(); //Our use, will contain our named indexes & config data

                    //Exception - extraColumns are not present
                    //unmatched column names
                    for (int i = 0; i < rawData.Count; i++)
                    {
                        string header = string.Empty;

                        if (i >= headers.Count)
                        {
                            Debug.Log("Mismatched header count for row. Data: " + rawData.ToString());
                        }
                        else
                        {
                            header = headers[i].ToString();
                        }

                        // Extra cells in a row beyond the header count all use the empty-string
                        // key; the last such cell is kept.
                        configFile[header] = rawData[i];
                    }

                    configData.Add(configFile);
                }

                // A config with an empty pattern is skipped entirely, and a repeated name makes
                // Add throw.
                m_gameConfigData.Add(parseConfig["name"].ToString(), configData);
            }
        }
    }


    void RefreshLoadingState()
    {
        // Both the scene coroutine and the data coroutine call this on completion, and either may
        // finish first; only the call that sees both flags set moves past the waiting phases.
        if (m_sceneLoaded && m_dataLoaded)
        {
            // GameReady is set only once the controller reports GoodToGo; otherwise
            // WaitForClickerManager polls and calls this again.
            LoadPhase = ClickerGameController.Instance != null && ClickerGameController.Instance.GoodToGo ? GameLoadPhase.GameReady : GameLoadPhase.WaitingForClickerManager;
            if (LoadPhase == GameLoadPhase.WaitingForClickerManager)
                StartCoroutine(WaitForClickerManager());
        }
        else if (m_sceneLoaded)
        {
            LoadPhase = GameLoadPhase.WaitingForData;
        }
        else if (m_dataLoaded)
        {
            LoadPhase = GameLoadPhase.WaitingForScene;
        }
        else
        {
            LoadPhase = GameLoadPhase.WaitingForEverything;
        }
    }

    IEnumerator WaitForClickerManager()
    {
        // Polls every frame until the controller is there and reports it is ready.
        yield return new WaitUntil(() => ClickerGameController.Instance != null && ClickerGameController.Instance.GoodToGo);
        RefreshLoadingState();
        ShopManager.Instance.iapController.ProcessPromotedIAPIfNeeded();
    }


    //-Enum-
    public enum GameLoadPhase
    {
        WaitingForEverything,
        WaitingForScene,
        WaitingForData,
        WaitingForClickerManager,
        GameReady
    }

}
