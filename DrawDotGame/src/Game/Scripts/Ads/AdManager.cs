/*
 * Exposes the ad display interface to the rest of the game by forwarding to an AdDistributor, and
 * throttles interstitials so only every fifth request actually shows one. The distributor is
 * created in InstallBindings, so every display member needs that call to have run first.
 */
using System;
using Game.Scripts.Ads.Networks;
using AlriLin.DI;
using UniRx;
using UnityEngine;
using Scope = AlriLin.DI.Scope;

namespace Game.Scripts.Ads
{
    public sealed class AdManager : BaseManager, IAdDisplay
    {
        public AdDistributor Distributor { get; private set; }
        private const int INTERSTITIAL_FREQUENCY = 5;
        private int _interstitalFrequency = INTERSTITIAL_FREQUENCY;

        public bool CanShowInterstitial => Distributor.CanShowInterstitial;

        public bool CanShowRewardMovie => Distributor.CanShowRewardMovie;

        public IObservable<Unit> ShowBannerAsObservable(bool isShow = true)
        {
            return Distributor.ShowBannerAsObservable(isShow);
        }

        /// <summary>
        /// The counter starts at 5. Calls one to four bring it to 4..1 and return an empty
        /// observable that completes at once. The fifth call brings it to 0, resets it to 5 and
        /// shows an ad.
        /// </summary>
        public IObservable<Unit> ShowInterstitialAsObservable(string placement = null)
        {
            _interstitalFrequency -= 1;
            if (0 < _interstitalFrequency)
            {
                return Observable.Empty<Unit>();
            }
            else
            {
                _interstitalFrequency = INTERSTITIAL_FREQUENCY;
                return Distributor.ShowInterstitialAsObservable(placement);
            }
        }

        public IObservable<Unit> ShowRewardMovieAsObservable(string placement = null)
        {
            return Distributor.ShowRewardMovieAsObservable(placement);
        }


        protected override void InstallBindings(ModuleInject inject)
        {
            base.InstallBindings(inject);
            // The platform is fixed to Android here, which also fixes the ProportionKey suffix.
            Distributor = new AdDistributor(Platform.Android);
            _interstitalFrequency = INTERSTITIAL_FREQUENCY;
        }

        protected override void SetupLifeCycle(Scope scope)
        {
            base.SetupLifeCycle(scope);
            scope.DontDestroy();
        }
    }
}
