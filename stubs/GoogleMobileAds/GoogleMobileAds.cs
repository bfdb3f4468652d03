// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): no ad server, so a load succeeds and a show
// opens and closes at once (with the reward, for a rewarded ad), each through the SDK's own events.
using System;

namespace GoogleMobileAds.Api
{
    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public enum AdPosition { Bottom }

    public sealed class AdRequest
    {
        public sealed class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public abstract class AdBase
    {
        protected readonly string AdUnitId;
        private bool _loaded;

        protected AdBase(string adUnitId) => AdUnitId = adUnitId;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request)
        {
            _loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded() => _loaded;

        protected void Present(Action whileOpen)
        {
            _loaded = false;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            whileOpen?.Invoke();
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    public sealed class BannerView : AdBase
    {
        /// <summary>
        /// The position is ignored and nothing is drawn: Show and Hide only flip Visible, whereas
        /// the SDK's banner appears on screen at the given position.
        /// </summary>
        public BannerView(string adUnitId, AdPosition position) : base(adUnitId) { }

        public bool Visible { get; private set; }

        public void Show() => Visible = true;
        public void Hide() => Visible = false;
    }

    public sealed class InterstitialAd : AdBase
    {
        public InterstitialAd(string adUnitId) : base(adUnitId) { }

        public void Show() => Present(null);
    }

    public sealed class RewardedAd : AdBase
    {
        public RewardedAd(string adUnitId) : base(adUnitId) { }

        public event EventHandler<EventArgs> OnUserEarnedReward;

        public void Show() => Present(() => OnUserEarnedReward?.Invoke(this, EventArgs.Empty));
    }
}
