// Stand-in for Google Mobile Ads: there is no ad network here. LoadAd makes one placeholder ad
// ready, Show logs which ad is shown and uses it up; a rewarded video is always watched to its end.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api {

    public class AdRequest {
        public class Builder {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class Reward : EventArgs { }

    public class AdFailedToLoadEventArgs : EventArgs { }

    public class AdSize {
        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition { Bottom }

    public class RewardBasedVideoAd {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        string loaded;

        public void LoadAd(AdRequest request, string adUnitId) { loaded = adUnitId; }
        public bool IsLoaded() { return loaded != null; }

        /// <summary>
        /// Unlike the plugin, Show here raises both events at once, inside the call, even when no
        /// ad was loaded.
        /// </summary>
        public void Show() {
            Debug.Log("Ad: rewarded video " + loaded + " shown");
            loaded = null;
            OnAdRewarded?.Invoke(this, new Reward());
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class InterstitialAd {
        public event EventHandler<EventArgs> OnAdClosed;
        readonly string adUnitId;
        bool loaded;

        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }
        public void LoadAd(AdRequest request) { loaded = true; }
        public bool IsLoaded() { return loaded; }
        public void Destroy() { loaded = false; }

        public void Show() {
            Debug.Log("Ad: interstitial " + adUnitId + " shown");
            loaded = false;
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class BannerView {
        readonly string adUnitId;

        public BannerView(string adUnitId, AdSize size, AdPosition position) { this.adUnitId = adUnitId; }
        public void LoadAd(AdRequest request) { }
        public void Show() { Debug.Log("Ad: banner " + adUnitId + " shown"); }
        public void Hide() { Debug.Log("Ad: banner " + adUnitId + " hidden"); }
    }
}
