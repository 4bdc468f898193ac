using System;
using UnityEngine.Advertisements;

/// <summary>
/// Plays rewarded videos and tells the caller whether the video was watched to the end.
/// </summary>
public static class AdcAdManager
{
    private const string RewardedPlacement = "rewardedVideo";

    /// <summary>
    /// -1 (the default) and 0 use Unity Ads, the only ad network for rewarded videos in the build;
    /// any other index forces a network that is not there, so no video plays.
    /// </summary>
    public static int AdsForceProvider { get; set; } = -1;

    public static void ShowRewardedAds(Action<bool> onFinished)
    {
        if (AdsForceProvider > 0 || !Advertisement.IsReady(RewardedPlacement))
        {
            onFinished(false);
            return;
        }
        Advertisement.Show(RewardedPlacement, new ShowOptions
        {
            resultCallback = result => onFinished(result == ShowResult.Finished)
        });
    }
}
