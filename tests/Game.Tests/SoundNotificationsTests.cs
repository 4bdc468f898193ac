/*
 * Runs each scenario against a fresh City by passing script commands to Do, then checks saved
 * settings, the audio listener, the scheduled notifications, the fake server's profiles and
 * requests, and the URLs the app opened. The two static helpers read the music source's state and
 * the sorted ids of scheduled notifications.
 */
using System;
using System.Linq;
using UnityEngine;
using UTNotifications;
using Xunit;

/// <summary>J38: sound and music, notifications, the push token and the rating popup.</summary>
public class SoundNotificationsTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each fact gets its own City, which Dispose
    /// tears down afterwards.
    /// </summary>
    readonly City _city = new City();
    public void Dispose() => _city.Dispose();

    /// <summary>
    /// Single throws unless exactly one AudioSource has this name, so a missing or duplicated music
    /// source fails the test instead of reading as false.
    /// </summary>
    static bool MusicPlays => UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(a => a.name == "Music AudioSource").isPlaying;
    /// <summary>
    /// Sorting the ids lets the assertions compare against a fixed ascending array, whatever order
    /// the game scheduled them in.
    /// </summary>
    static int[] Scheduled => Manager.Scheduled.Select(n => n.Id).OrderBy(i => i).ToArray();

    [Fact]
    public void SoundFollowsTheSettingsLeavingSchedulesNotificationsAndComingBackCancelsThem()
    {
        _city.Do("call PanelManager.ShowPanel \"[P] Settings\"", "wait 1");
        Assert.False(MusicPlays); // a new player starts with the music off
        // Each sound-then-music pair flips both settings: the first pair mutes the listener
        // (volume 0) and starts the music, and the second pair restores volume 1 and stops it.
        _city.Do("call SoundButton.OnPointerClick", "call SettingsPanel.MusicPressed");
        Assert.True(City.Save.IsSoundMuted);
        Assert.Equal(0f, AudioListener.volume);
        Assert.True(MusicPlays);
        Assert.Contains("soundText: Sound off", _city.Screen());
        _city.Do("call SoundButton.OnPointerClick", "call SettingsPanel.MusicPressed");
        Assert.Equal(1f, AudioListener.volume);
        Assert.False(MusicPlays);

        _city.Do("call PanelManager.ShowPanel \"[P] Cheats\"", "wait 1", "call Cheats.BuyAll", "wait 6");
        _city.Do("call Game.OnApplicationPause true");
        // The council's coming vote and the revenue forecasts (+1 h, +8 h).
        Assert.Equal(new[] { (int)NotificationTypes.VotingWillEnaddd, 20, 21 }, Scheduled);
        Assert.Contains("$", Manager.Scheduled.Last().Title);
        // Resuming is expected to clear every notification scheduled on pause.
        _city.Do("call Game.OnApplicationPause false");
        Assert.Empty(Manager.Scheduled);
    }

    [Fact]
    public void NotificationsFollowTheSettingAndTheGameState()
    {
        // The first NotifPressed turns notifications off, so pausing schedules nothing; the second
        // press turns them back on.
        _city.Do("call PanelManager.ShowPanel \"[P] Settings\"", "wait 1", "call SettingsPanel.NotifPressed", "call Game.OnApplicationPause true");
        Assert.Empty(Manager.Scheduled);
        _city.Do("call Game.OnApplicationPause false", "call SettingsPanel.NotifPressed");

        var building = Game.Instance.BuildingInfos[0];
        // Ten minutes into a one-hour job leaves 50 minutes, that is 3000 seconds; the range
        // allows for time that passes while the commands run.
        building.FiremanBeginWork = CoreExtensions.Now.AddMinutes(-10);
        building.FiremanDuration = TimeSpan.FromHours(1);
        City.Save.RevenueX2End24Hours = CoreExtensions.Now.AddHours(5);
        City.Save.NotifCrystalsShown = true;
        _city.Do("call Game.OnApplicationPause true");
        Assert.Equal(new[] { (int)NotificationTypes.VotingWillEnaddd, (int)NotificationTypes.DoubleRevenueEnd, (int)NotificationTypes.FireInBuilding }, Scheduled);
        Assert.InRange(Manager.Scheduled.Single(n => n.Id == (int)NotificationTypes.FireInBuilding).TriggerInSeconds.Value, 2990, 3000);
    }

    [Fact]
    public void PushTokenReachesTheServerOnce()
    {
        _city.Do("wait 2");
        var me = _city.Server.Profiles.Single(p => !p.Seeded);
        Assert.Equal(Manager.LocalToken, me.PushToken);
        // Requesting the token again and restarting must not send it twice, so exactly one device
        // update request is expected.
        _city.Do("call Game.RequestPushToken", "wait 1");
        _city.Restart();
        _city.Do("wait 2");
        Assert.Equal(1, _city.Server.Requests.Count(r => r.EndsWith("/device/update")));
    }

    [Fact]
    public void RatingOpensTheStoreForFourOrFiveStarsAndThanksOtherwise()
    {
        // OpenedUrls is static and is cleared so URLs opened before this test are not counted.
        Application.OpenedUrls.Clear();
        _city.Do("call PanelManager.ShowPanel \"[P] Rate\"", "wait 1", "call RateView.SetStars 4", "call RateView.SetStars 1", "wait 2");
        Assert.Equal("market://details?id=com.lorlato.tapinc", Assert.Single(Application.OpenedUrls));
        Assert.DoesNotContain("Thank you", _city.Screen());

        // Three stars on the reopened panel must show the thanks message and open no further URL.
        _city.Do("call PanelManager.ShowPanel \"[P] Rate\"", "wait 1", "call RateView.SetStars 3", "wait 2");
        Assert.Single(Application.OpenedUrls);
        Assert.Contains("message: Thank you for your rating!", _city.Screen());
    }
}
