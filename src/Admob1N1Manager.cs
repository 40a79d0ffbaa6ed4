/*
 * Loads and shows Google Mobile Ads banner, interstitial and rewarded video ads, and reports the
 * rewarded result back to ShinyRacingManager. Start attaches handlers to the shared rewarded-video
 * instance and starts the first load of each ad type. Each Request method picks the Android or iOS
 * unit id from the inspector fields according to the runtime platform. A rewarded request ends in
 * a call to ReviveEvent or ContinueEvent on the manager. That call happens at once when no video
 * can be shown, or otherwise from the close handler, which reads the flag the reward handler set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds;
using GoogleMobileAds.Api;


public class Admob1N1Manager : MonoBehaviour {

    public ShinyRacingManager _scM;

    private InterstitialAd interstitial;
    private RewardBasedVideoAd rewardBasedVideo;
    private BannerView bannerView;
    /// <summary>
    /// Set by the reward callback, then read and cleared when the video closes, so it records
    /// whether the reward was earned during the current showing.
    /// </summary>
    bool rewardedFlag;
    int rewardedCheck;
    /// <summary>
    /// Unit ids are chosen per platform; on any other platform the Request methods keep their local
    /// placeholder id.
    /// </summary>
    public string adUnitId_Reward_iOS = "YOUR_REWARD_AD_UNIT_ID_IOS";
    public string adUnitId_Reward_Android = "YOUR_REWARD_AD_UNIT_ID_ANDROID";

    public string adUnitId_Interstitial_iOS = "YOUR_INTERSTITIAL_AD_UNIT_ID_IOS";
    public string adUnitId_Interstitial_Android = "YOUR_INTERSTITIAL_AD_UNIT_ID_ANDROID";

    public string adUnitId_Banner_iOS = string.Empty;
    public string adUnitId_Banner_Android = string.Empty;

    /// <summary>
    /// RewardBasedVideoAd.Instance is one shared object, so the handlers are attached once here and
    /// every later load reuses them.
    /// </summary>
    void Start () {
        rewardBasedVideo = RewardBasedVideoAd.Instance;
        rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
        rewardBasedVideo.OnAdClosed += HandleRewardedClosed;
        rewardBasedVideo.OnAdFailedToLoad += HandleRewardedFail;
        RequestInterstitial();
        RequestRewardBasedVideo();
        RequestBanner();
    }
	

	void Update () {
	}
    public void RequestBanner()
    {

        string adUnitId = "unused";

        if (Application.platform == RuntimePlatform.Android)
        {
            adUnitId = adUnitId_Banner_Android;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            adUnitId = adUnitId_Banner_iOS;
        }
        // With ads removed the method returns before any BannerView exists, so no banner is
        // created or shown.
        if (_scM.saveLoad.removeAd)
        {
            return;
        }
        this.bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);
        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the banner with the request.
        bannerView.LoadAd(request);
        bannerView.Show();
    }

    public void hideBanner()
    {
        bannerView.Hide();
    }

    public void RequestRewardBasedVideo()
    {
        string adUnitId = "unused";

        if (Application.platform == RuntimePlatform.Android)
        {
            adUnitId = adUnitId_Reward_Android;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            adUnitId = adUnitId_Reward_iOS;
        }
        AdRequest request = new AdRequest.Builder().Build();
        // Loading is asynchronous; a failure arrives in HandleRewardedFail, which schedules this
        // method again.
        this.rewardBasedVideo.LoadAd(request, adUnitId);
    }
    public void RequestInterstitial()
    {
        string adUnitId = "unused";

        if (Application.platform == RuntimePlatform.Android)
        {
            adUnitId = adUnitId_Interstitial_Android;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            adUnitId = adUnitId_Interstitial_iOS;
        }
        // Each call replaces the previous interstitial, destroying it first so only one instance
        // is kept alive.
        if (this.interstitial != null)
        {
            this.interstitial.Destroy();
        }
        // Create an interstitial.
        this.interstitial = new InterstitialAd(adUnitId);
        // Register for ad events.
        this.interstitial.OnAdClosed += HandleInterstitialEnd;

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the interstitial with the request.
        this.interstitial.LoadAd(request);
    }
    public void ShowInterstitialAd()
    {
        // Reads the three characters after the first hyphen of the OS description as a number.
        // With no hyphen, IndexOf gives -1 and reading starts at 0, and a failed parse leaves the
        // level at 0, so the ad is still shown. A value of 26 or more skips the interstitial.
        int.TryParse(SystemInfo.operatingSystem.Substring(SystemInfo.operatingSystem.IndexOf("-") + 1, 3), out int androidApiLevel);
        if (androidApiLevel >= 26)
        {
            return;
        }
        // An unloaded interstitial is not waited for: a new load starts and this show request is
        // dropped.
        if (!interstitial.IsLoaded())
        {
            RequestInterstitial();
            return;
        }
        interstitial.Show();
    }
    public void ShowRewardAd()
    {
        // Same level check as ShowInterstitialAd; when the video is skipped, the player is revived
        // at once with no ad and no reward callback.
        int.TryParse(SystemInfo.operatingSystem.Substring(SystemInfo.operatingSystem.IndexOf("-") + 1, 3), out int androidApiLevel);
        if (androidApiLevel >= 26)
        {
            _scM.ReviveEvent();
            return;
        }

        if (!rewardBasedVideo.IsLoaded())
        {
            RequestRewardBasedVideo();
            _scM.ReviveEvent();
            return;
        }
        rewardedCheck = 0;
        rewardBasedVideo.Show();
    }
    public void HandleInterstitialEnd(object sender, EventArgs args)
    {

    }

    /// <summary>
    /// Runs when the video closes, whether or not it was watched to the end: a rewarded viewing
    /// revives, otherwise the run continues to its end. The flag is cleared and the next video
    /// requested so a later ShowRewardAd can find one loaded.
    /// </summary>
    public void HandleRewardedClosed(object sender, EventArgs args)
    {
        if (rewardedFlag)
        {
            _scM.ReviveEvent();
        }
        else
        {
            _scM.ContinueEvent();
        }
        rewardedFlag = false;
        RequestRewardBasedVideo();

        Debug.Log("HandleRewardedClosed");
    }
    public void HandleRewardedFail(object sender, AdFailedToLoadEventArgs args)
    {
        // Retries after 0.5 seconds through Invoke, which looks the method up by name, so the
        // string must match RequestRewardBasedVideo exactly.
        if (!rewardBasedVideo.IsLoaded())
        {
            Invoke("RequestRewardBasedVideo", 0.5f);
        }
        Debug.Log("HandleRewardedFail");
    }
    public void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        rewardedFlag = true;

        Debug.Log("HandleRewardBasedVideoRewarded");
    }
}
