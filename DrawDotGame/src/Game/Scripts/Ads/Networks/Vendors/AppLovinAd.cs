/*
 * Unity component that, when hooked into the AdManager, hands itself to the distributor's AppLovin
 * adapter and starts the AppLovin SDK. Each show call replaces a Subject that
 * onAppLovinEventReceived later completes or fails when the SDK reports the ad loaded, hidden or
 * failed. In the editor, where those events do not arrive, the subject completes on the next
 * frame. A rewarded view succeeds only if REWARDAPPROVED arrives before HIDDENREWARDED, and each
 * hide event preloads the next ad of that kind.
 */
using System;
using AlriLin.Hook;
using UniRx;
using UnityEngine;

namespace Game.Scripts.Ads.Networks.Vendors
{
    public class AppLovinAd : MonoBehaviour, IManagerHook
    {
        private const string SDK_KEY = "YOUR_APPLOVIN_SDK_KEY";

        private Subject<Unit> _showBannerRequest;
        private Subject<Unit> _showInterstitialRequest;
        private bool _isRewardVideoProvide;
        private Subject<Unit> _showRewardMovieRequest;

        public void Hook(object baseManager)
        {
            // Throws InvalidCastException unless given an AdManager. If its distributor has no
            // AppLovin adapter, the SDK is never started.
            var manager = (AdManager)baseManager;
            var network = (AppLovin)manager.Distributor.AdNetworks.Find((adNetwork) => adNetwork is AppLovin);
            if (network == null)
            {
                return;
            }

            // The adapter receives this component before the SDK starts.
            network.Initialize(this);
            Initialize();
        }

        private void Initialize()
        {
            // Verbose logging is turned on only in Android debug builds.
            if (Application.platform == RuntimePlatform.Android &&
                Debug.isDebugBuild)
            {
                global::AppLovin.SetVerboseLoggingOn(SDK_KEY);
            }

            global::AppLovin.SetSdkKey(SDK_KEY);
            global::AppLovin.InitializeSdk();
            global::AppLovin.SetTestAdsEnabled(Debug.isDebugBuild ? "true" : "false");
            // Registers this GameObject's name as the SDK's Unity listener; its
            // onAppLovinEventReceived handles the event strings below.
            global::AppLovin.SetUnityAdListener(name);
            global::AppLovin.SetRewardedVideoUsername(Debug.isDebugBuild ? "demo_user" : "user");
            // Loads one rewarded ad and one interstitial at start so the CanShow checks can turn
            // true; later loads are started from the HIDDEN events.
            global::AppLovin.LoadRewardedInterstitial(null);
            global::AppLovin.PreloadInterstitial(null);
        }

        public bool CanShowInterstitial => global::AppLovin.HasPreloadedInterstitial(null);

        public bool CanShowRewardMovie => global::AppLovin.IsIncentInterstitialReady(null);

        public IObservable<Unit> ShowBannerAsObservable(bool isShow)
        {
            if (isShow)
            {
                // The previous request's subject is disposed and replaced, so only the latest
                // caller receives the SDK's events.
                _showBannerRequest?.Dispose();
                _showBannerRequest = null;
                global::AppLovin.ShowAd(-10000, -50000);
                _showBannerRequest = new Subject<Unit>();
                //case. loadedAdEvent not observe in editor.
                if (Application.isEditor)
                {
                    Observable.NextFrame().Subscribe((_) =>
                    {
                        _showBannerRequest.OnNext(Unit.Default);
                        _showBannerRequest.OnCompleted();
                    });
                }

                return _showBannerRequest;
            }
            else
            {
                // Hiding does not wait for an SDK event; the empty observable completes at once.
                global::AppLovin.HideAd();
                return Observable.Empty<Unit>();
            }
        }

        public IObservable<Unit> ShowInterstitialAsObservable(string placement = null)
        {
            // With nothing preloaded, the request fails straight away without calling the SDK.
            if (!CanShowInterstitial)
            {
                return Observable.Throw<Unit>(new Exception("NotHasPreloadedInterstitial"));
            }

            _showInterstitialRequest?.Dispose();
            _showInterstitialRequest = null;
            global::AppLovin.ShowInterstitial(placement);
            _showInterstitialRequest = new Subject<Unit>();
            //case. loadedAdEvent not observe in editor.
            if (Application.isEditor)
            {
                Observable.NextFrame().Subscribe((_) =>
                {
                    _showInterstitialRequest.OnNext(Unit.Default);
                    _showInterstitialRequest.OnCompleted();
                });
            }

            return _showInterstitialRequest;
        }

        public IObservable<Unit> ShowRewardMovieAsObservable(string placement = null)
        {
            if (!CanShowRewardMovie)
            {
                return Observable.Throw<Unit>(new Exception("IsNotIncentInterstitialReady"));
            }

            _showRewardMovieRequest?.Dispose();
            _showRewardMovieRequest = null;
            global::AppLovin.ShowRewardedInterstitial(placement);
            _showRewardMovieRequest = new Subject<Unit>();
            //case. loadedAdEvent not observe in editor.
            if (Application.isEditor)
            {
                Observable.NextFrame().Subscribe((_) =>
                {
                    _showRewardMovieRequest.OnNext(Unit.Default);
                    _showRewardMovieRequest.OnCompleted();
                });
            }

            return _showRewardMovieRequest;
        }

        /// <summary>
        /// Maps SDK event strings onto the pending subjects. Every event is logged, and names not
        /// listed here change nothing.
        /// </summary>
        void onAppLovinEventReceived(string ev)
        {
            Debug.Log("Applovin: " + ev);
            switch (ev)
            {
                case "LOADEDBANNER":
                    _showBannerRequest?.OnNext(Unit.Default);
                    _showBannerRequest?.OnCompleted();
                    break;
                case "LOADBANNERFAILED":
                    _showBannerRequest?.OnError(new Exception(ev));
                    break;
                case "LOADEDINTER":
                    break;
                case "DISPLAYEDINTER":
                    break;
                case "HIDDENINTER":
                    // Preloads the next interstitial before reporting this one as finished.
                    global::AppLovin.PreloadInterstitial(null);
                    _showInterstitialRequest?.OnNext(Unit.Default);
                    _showInterstitialRequest?.OnCompleted();
                    break;
                case "LOADINTERFAILED":
                    _showInterstitialRequest?.OnError(new Exception(ev));
                    break;
                case "LOADEDREWARDED":
                    break;
                case "HIDDENREWARDED":
                    global::AppLovin.LoadRewardedInterstitial(null);
                    // REWARDAPPROVED followed by HIDDENREWARDED completes the request, while
                    // HIDDENREWARDED without approval fails it. The flag is cleared so the next
                    // view must be approved again.
                    if (_isRewardVideoProvide)
                    {
                        _isRewardVideoProvide = false;
                        _showRewardMovieRequest?.OnNext(Unit.Default);
                        _showRewardMovieRequest?.OnCompleted();
                    }
                    else
                    {
                        _showRewardMovieRequest?.OnError(new Exception(ev));
                    }
                    break;
                case "REWARDAPPROVED":
                    _isRewardVideoProvide = true;
                    break;
                case "USERCLOSEDEARLY":
                case "REWARDREJECTED":
                case "REWARDTIMEOUT":
                case "LOADREWARDEDFAILED":
                    // Each of these outcomes clears any approval and fails the pending reward
                    // request.
                    _isRewardVideoProvide = false;
                    _showRewardMovieRequest?.OnError(new Exception(ev));
                    break;
            }
        }
    }
}
