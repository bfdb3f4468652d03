/*
 * Forwards every IAdNetwork call to an AppLovinAd component that must first be supplied through
 * Initialize.
 */
using System;
using Game.Scripts.Ads.Networks.Vendors;
using UniRx;
using UnityEngine;

namespace Game.Scripts.Ads.Networks
{
    [Serializable]
    public class AppLovin : IAdNetwork, IAppLovinNetworkInitializer, IAdNetworkPropotion
    {
        public int Percentage { get; set; } = 100;
        /// <summary>
        /// Null until Initialize runs, so before that every member except Percentage throws
        /// NullReferenceException.
        /// </summary>
        private AppLovinAd _appLovinAd;

        #region IAdNetwork methods

        public void Initialize(AppLovinAd appLovinAd)
        {
            _appLovinAd = appLovinAd;
        }

        public bool CanShowInterstitial => _appLovinAd.CanShowInterstitial;

        public bool CanShowRewardMovie => _appLovinAd.CanShowRewardMovie;

        public IObservable<Unit> ShowBannerAsObservable(bool isShow) =>
            _appLovinAd.ShowBannerAsObservable(isShow);

        public IObservable<Unit> ShowInterstitialAsObservable(string placement = null) =>
            _appLovinAd.ShowInterstitialAsObservable(placement);

        public IObservable<Unit> ShowRewardMovieAsObservable(string placement = null) =>
            _appLovinAd.ShowRewardMovieAsObservable(placement);

        #endregion
    }
}
