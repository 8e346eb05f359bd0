/*
 * Connects the game to an Android activity for ads, payments and exit, and bundles some debug
 * helpers for inspecting and toggling scene hierarchies. Ad and pay requests go out through
 * AndroidJavaClass calls on the current activity. Their results come back later through the public
 * OnShowAd* and OnPay* methods, which take the id as a string. A reward-video request stores its
 * completion callback in m_onVideoComplete, and whichever result arrives first fires that callback
 * once and clears it. Static counters and ids hold state between calls.
 */
using MelriLor.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Advertising;


public class AdvertisingManager : SingletonInstance<AdvertisingManager>
{
    private const string PlacementID = "DefaultRewardedVideo";

    /// <summary>
    /// Pending reward-video callback; it receives true when the user earned the reward, and is
    /// cleared after the first result so it never fires twice.
    /// </summary>
    private Action<bool> m_onVideoComplete;
    #region 广告相关
    public static bool isDebug = true;
    /// <summary>
    /// Invoked with true by OnPaySuccess when the paid id equals GGAD_SPIN.
    /// </summary>
    public static Action<bool> paySpinResultAction;
    public bool VideoAvailable
    {
        get 
        {
            return isAdAvailable();
        }
    }

    public bool ShouldShowVideoAdvert
    {
        get 
        {
            return isAdAvailable();
        }
    }

    /// <summary>
    /// Reports availability synchronously; nothing is cached or awaited before the callback runs.
    /// </summary>
    public void CacheVideo(Action<bool> onVideoReady = null)
    {
        if (onVideoReady != null)
        {
            onVideoReady.Invoke(isAdAvailable());
        }
    }

    private IEnumerator CheckVideoStatus(Action<bool> onVideoCacheFinished)
    {
        yield break;
    }

    /// <summary>
    /// Overwrites any callback still pending, then requests a reward video (id 1); the return value
    /// is true whatever the outcome, and the real result arrives through OnShowAdSuccess or
    /// OnShowAdFail.
    /// </summary>
    public bool ShowVideo(Action<bool> onVideoComplete = null)
    {
        m_onVideoComplete = onVideoComplete;
        
        loadAd(1);

        return true;
    }

    /// <summary>
    /// Waits until the ad leaves the Showing state; if the user was not yet rewarded and the ad is
    /// still loaded, it waits up to 10 more seconds of real time for the award. Real time is used
    /// so a paused timeScale cannot stall the timeout.
    /// </summary>
    private IEnumerator ShowVideoCoroutine(Video ad, Action<bool> onVideoComplete)
    {
        MusicManager.Instance.MuteMusic();
        SoundManager.Instance.ClearSounds();
        TutorialManager.Instance.VideoPlaying = true;
        m_onVideoComplete = onVideoComplete;
        yield return new WaitUntil(() => ad.State != Video.AdState.Showing);       
        
        if (ad.State == Video.AdState.NotLoaded || ad.AwardUser == true)
        {
            Debug.LogFormat("State is... {0}", ad.State);
            CompleteAdPlay(ad, onVideoComplete);
            yield break;
        }
        //等待10秒
        float timeOutTime = Time.realtimeSinceStartup + 10.0f;
        yield return new WaitUntil(() => ad.AwardUser || ad.State == Video.AdState.NotLoaded || Time.realtimeSinceStartup > timeOutTime);
        CompleteAdPlay(ad, onVideoComplete);
    }
    
    /// <summary>
    /// Reads AwardUser once so the callback and the analytics report agree. Music and the tutorial
    /// flag are restored even when ad is null.
    /// </summary>
    private void CompleteAdPlay(Video ad, Action<bool> onVideoComplete)
    {
        
        if (ad != null)
        {
            bool awardUser = ad.AwardUser;
            
            if (m_onVideoComplete != null)
            {
                m_onVideoComplete(awardUser);
            }
            m_onVideoComplete = null;
            
            if (awardUser)
            {
                ClickerAnalytics.Instance.ReportIVIComplete();
            }
        }
        MusicManager.Instance.RestoreMusicSetting();
        TutorialManager.Instance.VideoPlaying = false;
    }
    #endregion

    #region 利用安卓代码所做的工具

    /// <summary>
    /// Logs the full path of every transform under gameObject, inactive ones included. Each path
    /// climbs to the scene root, not just to gameObject, e.g. "Canvas/Panel/Button".
    /// </summary>
    public static void GetTransform(GameObject gameObject)
    {
        String name = gameObject.name;
        Debug.Log(name + " GetTransform begin -----------------------------------");
        int transformCount = gameObject.GetComponentsInChildren<Transform>(true).Length;
        for (int i = 0; i < transformCount; i++)
        {
            // GetComponentsInChildren is called again on every iteration, so the hierarchy must
            // not change while the loop runs or the indices shift.
            Transform current = gameObject.GetComponentsInChildren<Transform>(true)[i].transform;
            String parentName = current.name;
            while (current.parent != null)
            {
                current = current.parent;
                parentName = current.name + "/" + parentName;
            }
            Debug.Log(parentName);
        }
        Debug.Log(name + " GetTransform end -----------------------------------");
    }

    /// <summary>
    /// Same walk as GetTransform, but only over Text components, logging each text followed by its
    /// root path.
    /// </summary>
    public static void GetUITextHave(GameObject gameObject)
    {
        String name = gameObject.name;
        Debug.Log(name + " GetUITextHave----------------------- begin");
        int textCount = gameObject.GetComponentsInChildren<Text>(true).Length;
        for (int i = 0; i < textCount; i++)
        {
            Transform current = gameObject.GetComponentsInChildren<Text>(true)[i].transform;
            String parentName = current.name;
            while (current.parent != null)
            {
                current = current.parent;
                parentName = current.name + "/" + parentName;
            }
            Debug.Log(gameObject.GetComponentsInChildren<Text>(true)[i].text + "--" + parentName);
        }

        Debug.Log(name + " GetUITextHave--------------------- end");
    }

    /// <summary>
    /// The index is zero-based among children with the matching name, in GetComponentsInChildren
    /// order. With three children named "Icon", index 1 returns the second one, and index 3 returns
    /// null. If parent itself has the name, it is returned whatever the index.
    /// </summary>
    public static GameObject FindGameObject(GameObject parent, string name, int index)
    {
        if (parent.name.Equals(name))
        {
            return parent;
        }
        int matchCount = 0;
        int transformCount = parent.GetComponentsInChildren<Transform>(true).Length;
        for (int i = 0; i < transformCount; i++)
        {
            Transform child = parent.GetComponentsInChildren<Transform>(true)[i].transform;
            if (child.name.Equals(name))
            {
                if (matchCount == index)
                {
                    return child.gameObject;
                }
                matchCount++;
            }
        }
        return null;
    }

    /// <summary>
    /// With active left at its default of false, this hides the match; nothing happens if no match
    /// exists.
    /// </summary>
    public static void SetGameObjectActive(GameObject parent, string name, int index, bool active = false)
    {
        GameObject go = FindGameObject(parent, name, index);
        if (go != null)
        {
            go.SetActive(active);
        }
    }

    /// <summary>
    /// Applies active to every descendant with that name, not just the first one.
    /// </summary>
    public static void SetGameObjectActiveCircle(GameObject parent, string name, bool active)
    {
        int transformCount = parent.GetComponentsInChildren<Transform>(true).Length;
        for (int i = 0; i < transformCount; i++)
        {
            Transform child = parent.GetComponentsInChildren<Transform>(true)[i].transform;
            if (child.name.Equals(name))
            {
                child.gameObject.SetActive(active);
            }
        }
    }

    /// <summary>
    /// Set to GGAD_SPIN by AddExMoney; -1 means no spin purchase has been recorded.
    /// </summary>
    public static int AddExMoneyId = -1;
    /// <summary>
    /// Counts calls to LoadInterstitialAd1 between interstitials.
    /// </summary>
    public static int changeScreenNum = 0;

    /// <summary>
    /// int.Parse throws on a non-numeric id. Only positive ids (reward videos) resolve the
    /// callback; banner (-1) and interstitial (0) results are ignored.
    /// </summary>
    public void OnShowAdSuccess(string adId)
    {
        Debug.Log("OnShowAdSuccess------------" + adId);
        if (int.Parse(adId) > 0)
        {
            if (m_onVideoComplete != null)
            {
                m_onVideoComplete(true);
            }
            m_onVideoComplete = null;
        }
    }

    public void OnShowAdFail(string adId)
    {
        Debug.Log("OnShowAdFail------------" + adId);
        if (int.Parse(adId) > 0)
        {
            if (m_onVideoComplete != null)
            {
                m_onVideoComplete(false);
            }
            m_onVideoComplete = null;
        }
    }
    #endregion

    #region 与安卓交互定义的方法
    public static class adType
    {
        public const int ad_interstitial = 0;
    }

    //Banner ---1/横幅广告 
    //0/插屏广告 
    //1/激励视频
    public static void loadAd(int adId)
    {
        Debug.Log("ggad:loadAd-" + adId + isAdAvailable().ToString());
        // When no ad is available, only reward requests (adId > 0) show a toast; banner and
        // interstitial requests return silently.
        if (!isAdAvailable())
        {
            if (adId > 0)
            {
                try
                {
                    AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    jc.GetStatic<AndroidJavaObject>("currentActivity").Call("toast", "暂无广告");
                }
                catch (Exception e)
                {

                    Debug.Log("toast ERROR");
                }
            }
            return;
        }
        try
        {
            // Dispatch by id: -1 is banner, 0 is interstitial, anything else is a reward video.
            // The called names must equal the activity's method names.
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            //在Activity中的方法名称参数一定要相等
            if (adId == -1)
            {
                jc.GetStatic<AndroidJavaObject>("currentActivity").Call("loadBannerAd", adId);
            }
            else if (adId == adType.ad_interstitial)
            {
                jc.GetStatic<AndroidJavaObject>("currentActivity").Call("loadInterstitialAd", adId);
            }
            else
            {
                jc.GetStatic<AndroidJavaObject>("currentActivity").Call("loadRewardVideoAd", adId);
            }
        }
        catch (Exception e)
        {
            Debug.Log("loadad ERROR");
            // A reward request that fails to reach the activity reports failure, so the pending
            // callback receives false instead of waiting forever.
            if (adId > 0)
            {
                Instance.OnShowAdFail(adId.ToString());
            }
        }
    }

    /// <summary>
    /// Ids below GGAD_SPIN are store products, mapped through GetProductId and completed as a store
    /// transaction. An id equal to GGAD_SPIN fires the spin action instead, and higher ids do
    /// nothing beyond the log.
    /// </summary>
    public void OnPaySuccess(string payId)
    {
        Debug.Log("OnPaySuccess=" + payId);
        int id = int.Parse(payId);
        if (id < (int)MelriLor.Store.PayID.GGAD_SPIN)
        {
            Singleton<MelriLor.Store.StoreManager>.Instance.OnPurchaseSucceeded(new MelriLor.Store.Transaction.Builder().SetProduct(MelriLor.Store.StoreManager.GetStoreProduct(MelriLor.Store.StoreManager.GetProductId(int.Parse(payId)))).Build());
        }
        if (id == (int)MelriLor.Store.PayID.GGAD_SPIN)
        {
            if (paySpinResultAction != null)
            {
                paySpinResultAction.Invoke(true);
            }

        }
    }

    public void OnPayFail(string payId)
    {
        Debug.Log("OnPayFail=" + payId);
    }

    public void OnPayCancel(string payId)
    {
        Debug.Log("OnPayCancel=" + payId);
    }

    /// <summary>
    /// Only sends the request; success, failure or cancel comes back through the OnPay* methods.
    /// </summary>
    public static void pay(int payId)
    {
        try
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            //在Activity中的方法名称参数一定要相等
            jc.GetStatic<AndroidJavaObject>("currentActivity").Call("pay", payId);
        }
        catch (Exception e)
        {
            Debug.Log("pay ERROR");
        }
    }

    public static bool isAdAvailable()
    {
        return true;
    }

    public static bool needGameExitPopup()
    {
        return false;
    }

    /// <summary>
    /// Any failure of the Java call is only logged, so the game keeps running.
    /// </summary>
    public static void QuitGame()
    {
        try
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            jc.GetStatic<AndroidJavaObject>("currentActivity").Call("exitGame");
        }
        catch (Exception e)
        {
            Debug.Log("exitGame error");
        }
    }

    public static void mLog(string s)
    {
        Debug.Log("ggad:" + s);
    }
    #endregion
    /// <summary>
    /// Only logs the name of the GameObject this manager sits on.
    /// </summary>
    void Start()
    {
        mLog("callback=" + gameObject.name);

    }

    /// <summary>
    /// Takes a comma-separated list of ids, skipping empty entries, so "3,,5" handles 3 and 5. A
    /// non-numeric entry throws and stops the remaining ids from being processed.
    /// </summary>
    public static void AddExMoney(string payIds)
    {
        if (string.IsNullOrEmpty(payIds))
        {
            return;
        }
        mLog("AddExMoney payIds:" + payIds);
        string[] payArray = payIds.Split(',');
        foreach (string pId in payArray)
        {
            mLog("AddExMoney:" + pId);
            if (string.IsNullOrEmpty(pId))
            {
                continue;
            }
            int id = int.Parse(pId);
            if (id >= 0 && id < (int)MelriLor.Store.PayID.GGAD_SPIN)
            {

                // Each id in [0, GGAD_SPIN) grants that product's gold amount and updates purchase
                // statistics.
                double goldToAward = PremiumCurrencyStoreProduct.GetSalesAmountForProductIdentifier(MelriLor.Store.StoreManager.GetStoreProduct(MelriLor.Store.StoreManager.GetProductId(id)), MelriLor.Store.StoreManager.GetProductId(id));
                ClickerGameController clicker = ClickerGameController.Instance;
                clicker.LifeTimeGoldPurchaseCount++;
                clicker.AddGold(goldToAward);
                clicker.HasBoughtGold = true;
                clicker.SaveableActions++;
                // Saves after every granted id, so progress from ids already processed survives if
                // a later one throws.
                clicker.SaveData(false);

            }

            if (id == (int)MelriLor.Store.PayID.GGAD_SPIN)
            {
                AddExMoneyId = id;
            }



        }
    }

    /// <summary>
    /// Loads an interstitial on every fifth call. Calls 1 to 4 raise the counter to 4; call 5 makes
    /// it 5, which is above 4, so it resets to 0 and loads the ad.
    /// </summary>
    public static void LoadInterstitialAd1()
    {
        changeScreenNum++;
        if (changeScreenNum > 4)
        {
            changeScreenNum = 0;
            AdvertisingManager.loadAd(adType.ad_interstitial);
        }
    }
}
