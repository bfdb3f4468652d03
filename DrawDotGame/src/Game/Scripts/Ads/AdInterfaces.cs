/*
 * Contracts for ad networks and for the distributor that picks among them. Each network shows
 * banners, interstitials and reward movies as observables and carries a percentage weight. The
 * fallback extensions chain networks, so a failed request falls through to the next network's
 * show. For example, a.CatchShowInterstitialAsObservable(b,
 * p).CatchShowInterstitialAsObservable(c, p) tries a, then b, then c.
 */
using System;
using System.Collections.Generic;
using Game.Scripts.Ads.Networks.Vendors;
using UniRx;

namespace Game.Scripts.Ads
{
    public enum Platform
    {
        Android,
        iOS,
    }

    public interface IAdDisplay
    {
        bool CanShowInterstitial { get; }
        bool CanShowRewardMovie { get; }
        IObservable<Unit> ShowBannerAsObservable(bool isShow);
        IObservable<Unit> ShowInterstitialAsObservable(string placement = null);
        IObservable<Unit> ShowRewardMovieAsObservable(string placement = null);
    }

    /// <summary>
    /// The network's weight in the distributor's lottery.
    /// </summary>
    public interface IAdNetworkPropotion
    {
        int Percentage { get; set; }
    }

    public interface IAdNetwork : IAdDisplay, IAdNetworkPropotion
    {
    }

    public interface IAdDistributor
    {
        List<IAdNetwork> AdNetworks { get; }
        DistributionConfig DistributionConfig { get; set; }
        string ProportionKey { get; }
        Dictionary<string, object> Dict { get; }
    }

    public interface IAppLovinNetworkInitializer
    {
        void Initialize(AppLovinAd appLovinAd);
    }

    /// <summary>
    /// When a request fails, the next network is asked instead.
    /// </summary>
    public static class AdNetworkFallback
    {
        /// <summary>
        /// Catch takes any exception from the first request and subscribes to the next network's
        /// request in its place; errors from the next network pass on to the caller.
        /// </summary>
        public static IObservable<Unit> CatchShowBannerAsObservable(this IObservable<Unit> request, IAdNetwork next, bool isShow) =>
            request.Catch((Exception _) => next.ShowBannerAsObservable(isShow));

        public static IObservable<Unit> CatchShowInterstitialAsObservable(this IObservable<Unit> request, IAdNetwork next, string placement) =>
            request.Catch((Exception _) => next.ShowInterstitialAsObservable(placement));

        public static IObservable<Unit> CatchShowRewardMovieAsObservable(this IObservable<Unit> request, IAdNetwork next, string placement) =>
            request.Catch((Exception _) => next.ShowRewardMovieAsObservable(placement));
    }
}
