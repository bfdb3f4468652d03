/*
 * Abstract base for Google Mobile Ads units. It stores the iOS and Android ad unit ids, tracks
 * whether the unit's ad is loaded, and holds a _showRequest subject for subclasses to complete.
 * Request clears IsLoaded and the load handler sets it, so the IsLoaded that AdMob reads reflects
 * the latest load result. A failed load also fails any pending show request on a later frame
 * through the main thread, not inside the SDK callback.
 */
using System;
using GoogleMobileAds.Api;
using UniRx;
using UnityEngine;

namespace Game.Scripts.Ads.Networks.Vendors
{
    public abstract class GoogleAd
    {
        protected readonly string UnitAdIdiOS;
        protected readonly string UnitAdIdAndroid;
        protected Subject<Unit> _showRequest;

        protected GoogleAd(string unitAdIdiOS, string unitAdIdAndroid)
        {
            UnitAdIdiOS = unitAdIdiOS;
            UnitAdIdAndroid = unitAdIdAndroid;
        }

        /// <summary>
        /// The setter is private, so subclasses change this only through Request and the load
        /// handlers, unless they override the property.
        /// </summary>
        public virtual bool IsLoaded { get; private set; }

        public virtual void Request()
        {
            IsLoaded = false;
        }

        protected void HandleOnAdLeavingApplication(object sender, EventArgs eventArgs)
        {
        }

        protected virtual void HandleOnAdLoaded(object sender, EventArgs args)
        {
            Debug.Log("HandleAdLoaded event received");
            IsLoaded = true;
        }

        protected virtual void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            Debug.Log("HandleFailedToReceiveAd event received with message: " + args.Message);
            IsLoaded = false;
            // The message is captured now, but _showRequest is read only when the frame runs, so a
            // request assigned in between receives this error.
            Observable.NextFrame()
                .SubscribeOnMainThread()
                .Subscribe((_) =>
                 {
                     _showRequest?.OnError(new Exception(args.Message));
                 }
                );
        }

        protected void HandleOnAdOpened(object sender, EventArgs args)
        {
            Debug.Log("HandleAdOpened event received");
        }

        /// <summary>
        /// Only logs here; overriding it is the way to act on a closed ad.
        /// </summary>
        protected virtual void HandleOnAdClosed(object sender, EventArgs args)
        {
            Debug.Log("HandleAdClosed event received");
        }

        protected void HandleOnAdLeftApplication(object sender, EventArgs args)
        {
            Debug.Log("HandleAdLeftApplication event received");
        }
    }
}
