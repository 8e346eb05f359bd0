// Stand-in for the Android side of the player: the Java activity the game reaches through AndroidJavaClass/AndroidJavaObject (ads, billing, toast, exit).
using System;
using System.Globalization;

namespace UnityEngine;

// A Java class or object. Only UnityPlayer.currentActivity exists; its answers come back the way the Java
// side's UnitySendMessage delivers them: a SendMessage to the callback object, on the next frame.
public class AndroidJavaObject
{
    const string PlayerClass = "com.unity3d.player.UnityPlayer";

    // Stand-in only: the name of the object that receives the activity's answers (set by the start).
    public static string CallbackObjectName { get; set; } = "AdvertisingManager";

    // Stand-in only: what billing answers to "pay". Unpaid unless a test sets it.
    public static bool BillingAnswersPaid { get; set; }

    readonly string m_class;
    readonly bool m_isActivity;

    internal AndroidJavaObject(string className, bool isActivity)
    {
        if (className != PlayerClass && !isActivity) throw new InvalidOperationException("java.lang.ClassNotFoundException: " + className);
        m_class = className;
        m_isActivity = isActivity;
    }

    public FieldType GetStatic<FieldType>(string fieldName)
    {
        if (!m_isActivity && fieldName == "currentActivity" && typeof(FieldType).IsAssignableFrom(typeof(AndroidJavaObject)))
            return (FieldType)(object)new AndroidJavaObject(PlayerClass + "Activity", true);
        throw new InvalidOperationException("java.lang.NoSuchFieldError: " + m_class + "." + fieldName);
    }

    public void Call(string methodName, params object[] args)
    {
        args = args ?? Array.Empty<object>();
        int wanted = methodName == "exitGame" ? 0 : 1;
        bool known = methodName is "loadRewardVideoAd" or "pay" or "toast" or "loadInterstitialAd" or "loadBannerAd" or "exitGame";
        if (!m_isActivity || !known || args.Length != wanted)
            throw new InvalidOperationException("java.lang.NoSuchMethodError: " + m_class + "." + methodName + " with " + args.Length + " argument(s)");

        string arg = wanted == 1 ? Convert.ToString(args[0], CultureInfo.InvariantCulture) : "";
        Debug.Log("Android: " + methodName + "(" + arg + ")");
        switch (methodName)
        {
            case "loadRewardVideoAd":   // the ad plays at once and is watched to the end
                Answer("OnShowAdSuccess", arg);
                break;
            case "pay":
                Answer(BillingAnswersPaid ? "OnPaySuccess" : "OnPayFail", arg);
                break;
            case "exitGame":
                Player.Quit();
                break;
        }
    }

    static void Answer(string method, string arg)
    {
        string target = CallbackObjectName;
        Player.Post(() =>
        {
            GameObject go = GameObject.Find(target);
            if (go == null) Debug.LogWarning("Android: no object named " + target + " for " + method + "(" + arg + ")");
            else go.SendMessage(method, arg);
        });
    }

    internal static void ResetSettings()
    {
        CallbackObjectName = "AdvertisingManager";
        BillingAnswersPaid = false;
    }
}

public class AndroidJavaClass : AndroidJavaObject
{
    public AndroidJavaClass(string className) : base(className, false) { }
}
