/*
 * Wraps the AdMob SDK formats for banners, interstitials and rewarded video. Each format's
 * constructor creates its SDK ad for the running platform, connects the SDK events to the shared
 * handlers and loads an ad right away. A show call creates a pending request subject and triggers
 * the SDK. An event handler later settles that request through Complete, or with an error for a
 * video closed without its reward. Each format has at most one pending request, because a new show
 * replaces it.
 */
using System;
using GoogleMobileAds.Api;
using UniRx;
using UnityEngine;

namespace Game.Scripts.Ads.Networks.Vendors
{
    /// <summary>
    /// The Google formats that AdMob shows; each requests its ad when made and again after showing one.
    /// </summary>
    public class GoogleAds
    {
        public GoogleBanner Banner { get; } = new GoogleBanner();
        public GoogleInterstitial Interstitial { get; } = new GoogleInterstitial();
        public GoogleRewardVideo RewardVideo { get; } = new GoogleRewardVideo();
    }

    /// <summary>
    /// One format on its SDK ad object, whose events go to GoogleAd's handlers.
    /// </summary>
    public abstract class GoogleFormat<TAd> : GoogleAd where TAd : AdBase
    {
        protected readonly TAd Ad;

        protected GoogleFormat(string unitAdIdiOS, string unitAdIdAndroid) : base(unitAdIdiOS, unitAdIdAndroid)
        {
            // Any platform other than an iPhone player, including the editor, uses the Android
            // unit id.
            Ad = Create(Application.platform == RuntimePlatform.IPhonePlayer ? UnitAdIdiOS : UnitAdIdAndroid);
            Ad.OnAdLoaded += HandleOnAdLoaded;
            Ad.OnAdFailedToLoad += HandleOnAdFailedToLoad;
            Ad.OnAdOpening += HandleOnAdOpened;
            Ad.OnAdClosed += HandleOnAdClosed;
            // Called from the base constructor, so it runs before any subclass constructor body;
            // Create must not rely on state that a subclass constructor sets.
            Request();
        }

        protected abstract TAd Create(string unitAdId);

        public override void Request()
        {
            base.Request();
            Ad.LoadAd(new AdRequest.Builder().Build());
        }

        /// <summary>The request made by the show, answered by the ad's events.</summary>
        protected IObservable<Unit> ShowAsObservable(Action show) => Observable.Create<Unit>(observer =>
        {
            _showRequest = new Subject<Unit>();
            var subscription = _showRequest.Subscribe(observer);
            show();
            return subscription;
        });

        protected void Complete()
        {
            // Taking and clearing the request first makes a second Complete do nothing, and it
            // lets a new show start from inside a subscriber.
            var request = _showRequest;
            _showRequest = null;
            request?.OnNext(Unit.Default);
            request?.OnCompleted();
        }
    }

    public class GoogleBanner : GoogleFormat<BannerView>
    {
        public GoogleBanner() : base("YOUR_ADMOB_BANNER_ID_IOS", "YOUR_ADMOB_BANNER_ID_ANDROID") { }

        protected override BannerView Create(string unitAdId) => new BannerView(unitAdId, AdPosition.Bottom);

        /// <summary>Showing loads a new banner and shows it once loaded; hiding is done at once.</summary>
        public IObservable<Unit> ShowBannerAsObservable(bool isShow)
        {
            if (!isShow)
            {
                Ad.Hide();
                return Observable.Empty<Unit>();
            }

            // Request loads a fresh banner; the banner is shown in HandleOnAdLoaded once it
            // arrives.
            return ShowAsObservable(Request);
        }

        protected override void HandleOnAdLoaded(object sender, EventArgs args)
        {
            base.HandleOnAdLoaded(sender, args);
            // Loads that no show started, such as the constructor's, only load the banner without
            // showing it.
            if (_showRequest == null) return;
            Ad.Show();
            Complete();
        }
    }

    public class GoogleInterstitial : GoogleFormat<InterstitialAd>
    {
        public GoogleInterstitial() : base("YOUR_ADMOB_INTERSTITIAL_ID_IOS", "YOUR_ADMOB_INTERSTITIAL_ID_ANDROID") { }

        protected override InterstitialAd Create(string unitAdId) => new InterstitialAd(unitAdId);

        public IObservable<Unit> ShowInterstitialAsObservable() =>
            IsLoaded ? ShowAsObservable(Ad.Show) : Observable.Throw<Unit>(new Exception("NotLoadedInterstitial"));

        protected override void HandleOnAdClosed(object sender, EventArgs args)
        {
            base.HandleOnAdClosed(sender, args);
            // Completes once the ad closes, then loads the next interstitial for the following
            // show.
            Complete();
            Request();
        }
    }

    public class GoogleRewardVideo : GoogleFormat<RewardedAd>
    {
        private bool _isRewarded;

        public GoogleRewardVideo() : base("YOUR_ADMOB_REWARDED_ID_IOS", "YOUR_ADMOB_REWARDED_ID_ANDROID") { }

        protected override RewardedAd Create(string unitAdId)
        {
            var ad = new RewardedAd(unitAdId);
            ad.OnUserEarnedReward += (sender, args) => _isRewarded = true;
            return ad;
        }

        public IObservable<Unit> ShowRewardMovieAsObservable() => IsLoaded
            ? ShowAsObservable(() =>
            {
                // Reset before showing, because the flag stays true from an earlier rewarded view.
                _isRewarded = false;
                Ad.Show();
            })
            : Observable.Throw<Unit>(new Exception("NotLoadedRewardVideo"));

        /// <summary>Closing without the reward fails the request.</summary>
        protected override void HandleOnAdClosed(object sender, EventArgs args)
        {
            base.HandleOnAdClosed(sender, args);
            if (_isRewarded) Complete();
            else _showRequest?.OnError(new Exception("NotRewarded"));
            Request();
        }
    }
}
