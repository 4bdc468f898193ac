using System;

/// <summary>
/// Plays rewarded videos through IronSource and tells the caller whether the video was watched
/// to its reward.
/// </summary>
public static class AdcAdManager
{
    private static Action<bool> _onFinished;

    /// <summary>
    /// -1 (the default) and 0 use IronSource, the only ad network in the build; any other index
    /// forces a network that is not there, so no video plays.
    /// </summary>
    public static int AdsForceProvider { get; set; } = -1;

    public static void ShowRewardedAds(Action<bool> onFinished)
    {
        if (AdsForceProvider > 0 || _onFinished != null || !IronSource.Agent.isRewardedVideoAvailable())
        {
            onFinished(false);
            return;
        }
        _onFinished = onFinished;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewarded;
        IronSourceEvents.onRewardedVideoAdClosedEvent += OnClosed;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += OnShowFailed;
        IronSource.Agent.showRewardedVideo();
    }

    private static void OnRewarded(IronSourcePlacement placement)
    {
        Finish(true);
    }

    /// <summary>
    /// A video closed before its reward counts as not watched.
    /// </summary>
    private static void OnClosed()
    {
        Finish(false);
    }

    private static void OnShowFailed(IronSourceError error)
    {
        Finish(false);
    }

    private static void Finish(bool watched)
    {
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= OnRewarded;
        IronSourceEvents.onRewardedVideoAdClosedEvent -= OnClosed;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent -= OnShowFailed;
        Action<bool> onFinished = _onFinished;
        _onFinished = null;
        if (onFinished != null)
        {
            onFinished(watched);
        }
    }
}
