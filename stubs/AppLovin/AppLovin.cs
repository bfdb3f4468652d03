// Stand-in for the AppLovin Unity SDK (the global AppLovin class). There is no ad server: a load succeeds at once,
// and a show answers as the SDK does, through onAppLovinEventReceived messages to the listener object's name,
// one event a frame.
using System.Collections.Generic;
using UnityEngine;

public static class AppLovin
{
    private static string _listener;
    private static bool _interstitialReady;
    private static bool _rewardedReady;

    public static void SetVerboseLoggingOn(string sdkKey) { }
    public static void SetSdkKey(string sdkKey) { }
    public static void InitializeSdk() { }
    public static void SetTestAdsEnabled(string enabled) { }
    public static void SetRewardedVideoUsername(string username) { }

    public static void SetUnityAdListener(string gameObjectName) => _listener = gameObjectName;

    public static void PreloadInterstitial(string zoneId)
    {
        _interstitialReady = true;
        Events.Send("LOADEDINTER");
    }

    public static void LoadRewardedInterstitial(string zoneId)
    {
        _rewardedReady = true;
        Events.Send("LOADEDREWARDED");
    }

    public static bool HasPreloadedInterstitial(string zoneId) => _interstitialReady;

    public static bool IsIncentInterstitialReady(string zoneId) => _rewardedReady;

    public static void ShowAd(float xPosition, float yPosition) => Events.Send("LOADEDBANNER");

    public static void HideAd() { }

    public static void ShowInterstitial(string placement)
    {
        _interstitialReady = false;
        Events.Send("DISPLAYEDINTER", "HIDDENINTER");
    }

    public static void ShowRewardedInterstitial(string placement)
    {
        _rewardedReady = false;
        Events.Send("DISPLAYEDREWARDED", "REWARDAPPROVED", "HIDDENREWARDED");
    }

    /// <summary>The SDK's callbacks, delivered on later frames.</summary>
    private sealed class Events : MonoBehaviour
    {
        private static Events _instance;
        private readonly Queue<string> _queue = new Queue<string>();

        public static void Send(params string[] events)
        {
            if (!_instance)
            {
                var go = new GameObject("AppLovinSdk") { hideFlags = HideFlags.HideAndDontSave };
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<Events>();
            }
            foreach (var e in events) _instance._queue.Enqueue(e);
        }

        private void Update()
        {
            if (_queue.Count > 0) GameObject.Find(_listener)?.SendMessage("onAppLovinEventReceived", _queue.Dequeue());
        }
    }
}
