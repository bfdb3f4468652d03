/*
 * Adapts a GoogleAds vendor object, created in the constructor, to the IAdNetwork calls. Readiness
 * comes from the IsLoaded flags of its interstitial and reward units, and the show calls ignore
 * the placement argument.
 */
using System;
using Game.Scripts.Ads.Networks.Vendors;
using UniRx;
using UnityEngine;

namespace Game.Scripts.Ads.Networks
{
    [Serializable]
    public class AdMob : IAdNetwork, IAdNetworkPropotion
    {
        /// <summary>
        /// Default weight 100, the same as AppLovin, so without a config both are equally likely to
        /// be drawn first.
        /// </summary>
        public int Percentage { get; set; } = 100;

        #region IAdNetwork methodss
        private readonly GoogleAds _googleAds;

        public AdMob()
        {
            _googleAds = new GoogleAds();
        }

        public bool CanShowInterstitial => _googleAds.Interstitial.IsLoaded;

        public bool CanShowRewardMovie => _googleAds.RewardVideo.IsLoaded;

        public IObservable<Unit> ShowBannerAsObservable(bool isShow) =>
            _googleAds.Banner.ShowBannerAsObservable(isShow);

        public IObservable<Unit> ShowInterstitialAsObservable(string placement = null) =>
            _googleAds.Interstitial.ShowInterstitialAsObservable();

        public IObservable<Unit> ShowRewardMovieAsObservable(string placement = null) =>
            _googleAds.RewardVideo.ShowRewardMovieAsObservable();

        #endregion
    }
}
