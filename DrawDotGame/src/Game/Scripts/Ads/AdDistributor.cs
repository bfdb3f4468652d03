/*
 * Keeps AppLovin and AdMob adapters with integer weights. For every show call it draws a weighted
 * random order of them and builds one request: it starts with the first drawn network and passes
 * each later one to the Catch... helper for that ad type. The weights are read and written as a
 * DistributionConfig, and Dict exposes that config as JSON under a platform-specific key. Banners
 * use every network, while interstitial and reward requests keep only networks whose CanShow flag
 * is true at call time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.Ads.Networks;
using UniRx;
using UnityEngine;

namespace Game.Scripts.Ads
{
    public class AdDistributor : IAdDistributor, IAdDisplay
    {
        #region Constants

        /// <summary>
        /// Base key; ProportionKey appends the platform name, so Platform.Android gives
        /// "ad_networks_proportion_Android".
        /// </summary>
        private const string FB_RC_ADNETWORKS_PROPORTION = "ad_networks_proportion";

        #endregion


        #region IAdDistributor values

        private Platform Platform { get; }
        /// <summary>
        /// The order here matters: when all remaining weights are zero, the draw appends networks
        /// in this order.
        /// </summary>
        private readonly IAdNetwork[] _adNetwork = new IAdNetwork[]
        {
            new Networks.AppLovin(),
            new AdMob()
        };

        /// <summary>
        /// Builds a new list on each call, so adding or removing items does not touch _adNetwork.
        /// The items are the same adapter instances, though, so setting Percentage through them
        /// changes the draw.
        /// </summary>
        public List<IAdNetwork> AdNetworks => _adNetwork.ToList();

        public DistributionConfig DistributionConfig
        {
            get
            {
                // Each entry is named by the adapter's runtime type name, such as "AppLovin" or
                // "AdMob", and the setter matches entries by that same string.
                return new DistributionConfig(Platform.ToString("G"),
                    AdNetworks.ConvertAll(ad => new DistributionRatio(ad.GetType().Name, ad.Percentage)));
            }
            set => AdNetworks.ForEach((ad) =>
            {
                var network = value.Networks.Find(n => n.Network == ad.GetType().Name);
                // An adapter absent from the config gets weight 1 rather than keeping its previous
                // weight.
                ad.Percentage = network?.Percentage ?? 1;
            });
        }

        public string ProportionKey
        {
            get => $"{FB_RC_ADNETWORKS_PROPORTION}_{Platform:G}";
        }

        public Dictionary<string, object> Dict
        {
            get
            {
                var dict = new Dictionary<string, object>();
                // JsonUtility writes the config's public fields, OS and Networks.
                dict.Add(ProportionKey, JsonUtility.ToJson(DistributionConfig));
                return dict;
            }
        }

        #endregion

        #region IDisplay values

        /// <summary>
        /// True if at least one adapter reports a loaded interstitial.
        /// </summary>
        public bool CanShowInterstitial =>
            0 < AdNetworks.Count((network) => network.CanShowInterstitial);

        public bool CanShowRewardMovie =>
            0 < AdNetworks.Count(network => network.CanShowRewardMovie);

        #endregion

        public AdDistributor(Platform platform)
        {
            Platform = platform;
        }

        #region IDisplay methods

        public IObservable<Unit> ShowBannerAsObservable(bool isShow)
        {
            if (isShow)
            {
                // The draw always returns every adapter, so First has an element here.
                var linkedAdNetWorks = new LinkedList<IAdNetwork>(LotteryedNetworks);

                var displayRequest = linkedAdNetWorks.First().ShowBannerAsObservable(isShow);
                linkedAdNetWorks.RemoveFirst();
                while (0 < linkedAdNetWorks.Count)
                {
                    displayRequest = displayRequest.CatchShowBannerAsObservable(linkedAdNetWorks.First(), isShow);
                    linkedAdNetWorks.RemoveFirst();
                }

                return displayRequest;
            }
            else
            {
                // Hiding goes to all adapters, not only a drawn one, and finishes once every hide
                // request completes.
                return Observable.WhenAll(AdNetworks.ConvertAll(network => network.ShowBannerAsObservable(false)));
            }
        }

        public IObservable<Unit> ShowInterstitialAsObservable(string placement = null)
        {
            // Filtering keeps the drawn order and drops adapters that are not ready yet.
            var linkedAdNetWorks = new LinkedList<IAdNetwork>(
                LotteryedNetworks.FindAll(network => network.CanShowInterstitial));

            var displayRequest = linkedAdNetWorks.First().ShowInterstitialAsObservable(placement);
            linkedAdNetWorks.RemoveFirst();
            while (0 < linkedAdNetWorks.Count)
            {
                displayRequest =
                    displayRequest.CatchShowInterstitialAsObservable(linkedAdNetWorks.First(), placement);
                linkedAdNetWorks.RemoveFirst();
            }

            return displayRequest;
        }

        public IObservable<Unit> ShowRewardMovieAsObservable(string placement = null)
        {
            var linkedAdNetWorks = new LinkedList<IAdNetwork>(
                LotteryedNetworks.FindAll(network => network.CanShowRewardMovie));

            var displayRequest = linkedAdNetWorks.First().ShowRewardMovieAsObservable(placement);
            linkedAdNetWorks.RemoveFirst();
            while (0 < linkedAdNetWorks.Count)
            {
                displayRequest = displayRequest.CatchShowRewardMovieAsObservable(linkedAdNetWorks.First(), placement);
                linkedAdNetWorks.RemoveFirst();
            }

            return displayRequest;
        }

        /// <summary>
        /// Weighted draw without replacement: each pass picks one remaining adapter with chance
        /// weight/total and removes it. With weights 100 and 100, target is 0..199; a target below
        /// 100 picks AppLovin, otherwise AdMob, and the other follows. With weights 0 and 10, the
        /// zero-weight adapter is never drawn and is appended last once the remaining total is 0.
        /// </summary>
        private List<IAdNetwork> LotteryedNetworks
        {
            get
            {
                var networks = new List<IAdNetwork>(_adNetwork);
                var result = new List<IAdNetwork>();
                while (0 < networks.Count)
                {
                    var total = networks.Sum((network) => network.Percentage);
                    if (total <= 0)
                    {
                        result.AddRange(networks);
                        break;
                    }

                    // The int overload excludes the upper bound, so target is 0..total-1, and
                    // subtracting every weight always takes it below zero by the last adapter.
                    var target = UnityEngine.Random.Range(0, total);

                    foreach (var network in networks)
                    {
                        target -= network.Percentage;

                        if (target < 0)
                        {
                            result.Add(network);
                            // Leaving the foreach right after Remove avoids continuing to
                            // enumerate a list that was just modified.
                            networks.Remove(network);
                            break;
                        }
                    }
                }

                return result;
            }
        }

        #endregion
    }
}
