using System;
using Fyber;
using UnityEngine;

// Rewarded video and interstitial ads, shown through the ads SDK.
// snake.json: "ads": { "video_reward": gold per watched video (0 stops offering videos),
//                      "interstitial_interval": games between two interstitials }
public class AdvertManager : MonoBehaviour
{
    private const string RewardedVideoPlacement = "rewarded_video";

    private const string InterstitialPlacement = "interstitial";

    private const string InterstitialAdsRemovedKey = "InterstitialAdsRemoved";

    public static event Action<AdvertResult> OnRewardedVideoAdResult;

    public static event Action<int> OnVideoAdReward;

    public static int VideoAdRewardAmount = 20;

    public static int DefaultInterstitialInterval = 4;

    public int currentInterstitialInterval = DefaultInterstitialInterval;

    private static AdvertManager mInstance;

    private bool mDownloadsEnabled = true;

    private bool mRequestPending;

    private bool mPlayVideoWhenReady;

    private int mGamesSinceInterstitial;

    public static AdvertManager instance
    {
        get
        {
            return mInstance;
        }
    }

    public bool interstitialAdsRemoved
    {
        get
        {
            return PlayerPrefs.GetInt(InterstitialAdsRemovedKey, 0) == 1;
        }
    }

    public bool rewardedVideoAdAvailable
    {
        get
        {
            return Rewarded.IsAvailable(RewardedVideoPlacement);
        }
    }

    public void SetConfig(JSONObject configJson)
    {
        JSONObject ads = configJson["ads"];
        if (ads == null)
            return;

        bool usingDefaultInterval = currentInterstitialInterval == DefaultInterstitialInterval;
        ads.GetField(out VideoAdRewardAmount, "video_reward", VideoAdRewardAmount);
        ads.GetField(out DefaultInterstitialInterval, "interstitial_interval", DefaultInterstitialInterval);
        if (usingDefaultInterval)
            currentInterstitialInterval = DefaultInterstitialInterval;
    }

    public bool ShouldShowRewardedAd()
    {
        return VideoAdRewardAmount > 0;
    }

    public void ShowRewardedVideoAd()
    {
        if (rewardedVideoAdAvailable)
            Rewarded.Show(RewardedVideoPlacement);
        else
            RequestRewardedVideoAd(true);
    }

    public void RequestRewardedVideoAd(bool playWhenReady)
    {
        mPlayVideoWhenReady = playWhenReady;

        if (!mDownloadsEnabled)
        {
            mRequestPending = true;
            return;
        }

        Rewarded.Request(RewardedVideoPlacement);
    }

    public void EnableDownloads(bool enable)
    {
        mDownloadsEnabled = enable;

        if (enable && mRequestPending)
        {
            mRequestPending = false;
            Rewarded.Request(RewardedVideoPlacement);
        }
    }

    public void RemoveInterstitialAds()
    {
        PlayerPrefs.SetInt(InterstitialAdsRemovedKey, 1);
        Debug.Log("AdvertManager: interstitial ads removed");
    }

    void Awake()
    {
        if (mInstance != null)
        {
            Debug.LogError("Multiple instances of " + GetType());
            return;
        }

        mInstance = this;
        Rewarded.OnAvailable += OnRewardedVideoAvailable;
        Rewarded.OnUnavailable += OnRewardedVideoUnavailable;
        Rewarded.OnCompletion += OnRewardedVideoCompletion;
        SnakeEvent.OnGameSessionEnded += OnGameSessionEnded;
    }

    void OnDestroy()
    {
        if (mInstance != this)
            return;

        mInstance = null;
        Rewarded.OnAvailable -= OnRewardedVideoAvailable;
        Rewarded.OnUnavailable -= OnRewardedVideoUnavailable;
        Rewarded.OnCompletion -= OnRewardedVideoCompletion;
        SnakeEvent.OnGameSessionEnded -= OnGameSessionEnded;
    }

    private void OnRewardedVideoAvailable(string placementId)
    {
        if (!mPlayVideoWhenReady)
            return;

        mPlayVideoWhenReady = false;
        Rewarded.Show(placementId);
    }

    private void OnRewardedVideoUnavailable(string placementId)
    {
        if (!mPlayVideoWhenReady)
            return;

        mPlayVideoWhenReady = false;
        SendRewardedVideoAdResult(AdvertResult.Failed);
    }

    private void OnRewardedVideoCompletion(string placementId, bool finished)
    {
        SendRewardedVideoAdResult(finished ? AdvertResult.Finished : AdvertResult.Skipped);

        if (finished && OnVideoAdReward != null)
            OnVideoAdReward(VideoAdRewardAmount);
    }

    private void SendRewardedVideoAdResult(AdvertResult result)
    {
        Debug.Log("AdvertManager: rewarded video " + result);

        if (OnRewardedVideoAdResult != null)
            OnRewardedVideoAdResult(result);
    }

    private void OnGameSessionEnded()
    {
        mGamesSinceInterstitial++;

        if (interstitialAdsRemoved || mGamesSinceInterstitial < currentInterstitialInterval)
            return;

        if (Interstitial.IsAvailable(InterstitialPlacement))
        {
            mGamesSinceInterstitial = 0;
            Interstitial.Show(InterstitialPlacement);
        }
        else
        {
            Interstitial.Request(InterstitialPlacement);
        }
    }
}
