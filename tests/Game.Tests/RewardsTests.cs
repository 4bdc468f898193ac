/*
 * Drives a running City through script lines and checks reward flows: the tap achievement's stars
 * and their one-time payouts, task claims that depend on a condition, and the daily login reward
 * with its daily report. Each test builds its own City in a using declaration, so disposing it
 * ends that test's game. The tests read results straight from Game.Storage and the screen dump.
 * They capture the crystal balance before a claim and repeat the claim afterwards, which shows
 * that a reward is paid only once.
 */
using System;
using System.Linq;
using GooglePlayGames;
using Xunit;

/// <summary>J15 achievements, J16 tasks, J33 daily login reward and daily report.</summary>
public class RewardsTests
{
    /// <summary>
    /// This script line opens the tasks panel, which holds the achievements list, and is shared by
    /// the tests that read or claim achievements.
    /// </summary>
    private static string Achievements = "call PanelManager.ShowPanel \"[P] Tasks\"";

    [Fact]
    public void TapsFillTheTapAchievementWhichIsClaimedOnceAndReportedToGooglePlay()
    {
        using var city = new City();
        // 100 taps reach the first star's goal, so the next lines expect the bar to show 100 of
        // 100.
        city.Run(Enumerable.Repeat("tap", 100).ToArray());
        var screen = city.Run(Achievements, "wait 1", "screen");
        Assert.Contains("description: Taps: 100 of 100", screen);
        Assert.Contains("description: Capital: 10", screen);
        // Progress on the tap achievement must reach the Play Games platform as this call string,
        // which PlayGamesPlatform.Calls records.
        Assert.Contains("ReportProgress:YOUR_ACHIEVEMENT_ID_MULTITAP:0", PlayGamesPlatform.Calls);
        var crystals = Game.Storage.Crystals;

        // Claiming the first star pays 5 crystals and moves the bar to the next goal of 1000. The
        // second OnBuy below comes with taps still under 1000, so it must pay nothing.
        Assert.Contains("description: Taps: 0 of 1000", city.Run("call \"AchievementsView/template(Clone)\".OnBuy", "wait 1", "screen"));
        Assert.Equal(crystals + 5, Game.Storage.Crystals);
        // Achievements[0] holds the number of stars claimed on the tap achievement.
        Assert.Equal(1, Game.Storage.SaveData.Achievements[0]);
        city.Run("call \"AchievementsView/template(Clone)\".OnBuy", "wait 1");
        Assert.Equal(crystals + 5, Game.Storage.Crystals);
    }

    [Fact]
    public void EachStarPaysItsOwnRewardOnceReachedAndNoneAfterTheFifth()
    {
        using var city = new City();
        var tap = AchievementsManager.Instance.Achievements[0];
        var stats = Game.Storage.SaveData.Statistics;
        var crystals = Game.Storage.Crystals;
        // One star is claimed and the count is 999 taps, so BuyNext falls short of the 1000 goal
        // and crystals, stars and the count stay as they were.
        Game.Storage.SaveData.Achievements[0] = 1;
        stats.AchievementTapCount = 999;
        tap.BuyNext();
        Assert.Equal((crystals, 1, 999), (Game.Storage.Crystals, tap.Stars, stats.AchievementTapCount));
        stats.AchievementTapCount = 1000;
        // At 1000 taps the second star pays 10. The test then sets 4 claimed stars and 100000
        // taps, and the fifth star pays 50 more, for 60 in all.
        tap.BuyNext();
        Assert.Equal(crystals + 10, Game.Storage.Crystals);
        stats.AchievementTapCount = 100000;
        Game.Storage.SaveData.Achievements[0] = 4;
        tap.BuyNext();
        Assert.Equal(crystals + 60, Game.Storage.Crystals);
        Assert.Equal(5, tap.Stars);
        // With all five stars claimed nothing is next, so the further BuyNext leaves the balance
        // at plus 60.
        Assert.False(tap.IsNextAvailable());
        tap.BuyNext();
        Assert.Equal(crystals + 60, Game.Storage.Crystals);
    }

    [Fact]
    public void ATaskGivesItsRewardOnceWhenItsConditionHolds()
    {
        using var city = new City();
        var crystals = Game.Storage.Crystals;
        // The large balance lets BuildingUpgradeView.OnBuy below buy building levels without
        // running short.
        city.Cheat("SetBalance 1000000");
        // Run with true returns the log. One building level doesn't meet task #4's condition, so
        // Take is refused and nothing is paid.
        Assert.Contains("[Cannot] Take", city.Run(true, "call BuildingUpgradeView.OnBuy", Achievements, "wait 1", "call \"taskTemplate(Clone)#4\".Take", "wait 3"));
        Assert.Equal(crystals, Game.Storage.Crystals);

        // A building level bought while the reward flies checks the tasks again: the claim button stays off.
        var said = city.Run(true, "call \"taskTemplate(Clone)#2\".Take", "call BuildingUpgradeView.OnBuy", "call \"taskTemplate(Clone)#2\".Take", "wait 3",
            "call \"taskTemplate(Clone)#2\".Take", "wait 3");
        // Splitting on the refusal text gives three parts for two refusals: one for the Take while
        // the reward flies and one for the Take after the claim. Only one claim of 50 crystals
        // gets through.
        Assert.Equal(3, said.Split("[Cannot] Take").Length);
        Assert.Equal(crystals + 50, Game.Storage.Crystals);
        // A claimed task is saved under its key, and an unclaimed one has no key at all.
        Assert.True(Game.Storage.SaveData.Tasks["Building"]);
        Assert.False(Game.Storage.SaveData.Tasks.ContainsKey("Mafia"));
    }

    [Fact]
    public void ANewDaysRewardIsTakenOnceAndTheReportShowsTheDailyTop()
    {
        using var city = new City();
        var data = Game.Storage.SaveData;
        Assert.True(data.LastStatisticsTime.Year > 2017);
        data.Statistics.TutorialStep = (int)TutorialManager.Step.Done;
        // The test moves the last statistics time back a day and lowers the saved capital by 1500.
        // With the tutorial done, the restart then sees a new day with growth to report.
        data.LastStatisticsTime -= TimeSpan.FromDays(1);
        data.LastStatisticsCapital = Game.Storage.Capital - (BigNumber.FastBigNumber)1500;
        city.Restart();

        var screen = city.Run("wait 3", "screen");
        // The report lists one row per named server profile, and splitting on the row prefix gives
        // one more part than there are rows.
        Assert.Equal(city.Server.Profiles.Count(p => p.Name != ""), screen.Split("Player(Clone)/name: ").Length - 1);
        Assert.Contains("UiDailyRevenue/day: Day 1", city.Run("call MessageBoxDayliReport.Close 3", "wait 3", "screen"));
        var crystals = Game.Storage.Crystals;
        city.Run("call UiDailyRevenue.OnTake", "wait 3");
        Assert.Equal(crystals + 5, Game.Storage.Crystals);
        Assert.Equal(1, Game.Storage.SaveData.CurrentRevenueDay);
        // Called again after the take, OpenIfNeed must not reopen the panel for the same day.
        UiDailyRevenue.OpenIfNeed();
        Assert.Null(UnityEngine.Object.FindObjectOfType<UiDailyRevenue>());
    }

    [Fact]
    public void TheStreakCountsConsecutiveDaysStartsOverAfterAGapAndAfterDayTwenty()
    {
        using var city = new City();
        var data = Game.Storage.SaveData;
        data.Statistics.TutorialStep = (int)TutorialManager.Step.Done;
        // Each case is (saved day, days since the last visit, day shown). A one-day gap continues
        // the streak, while a longer gap or a finished day 20 starts again at day 1.
        foreach (var (day, gap, shown) in new[] { (5, 1, "Day 6"), (5, 3, "Day 1"), (20, 1, "Day 1"), (15, 1, "Day 16") })
        {
            data.CurrentRevenueDay = day;
            data.LastVisitDay = CoreExtensions.Now - TimeSpan.FromDays(gap);
            UiDailyRevenue.OpenIfNeed();
            Assert.Contains("UiDailyRevenue/day: " + shown, city.Run("screen"));
            // The grid has the day's cell, the one to take.
            city.Run("wait 0.1");
            var cell = UnityEngine.Object.FindObjectsOfType<UiDailyRevenueItem>().Single(i => i.GetComponentInChildren<UnityEngine.UI.Button>().interactable);
            Assert.Equal(shown, "Day " + cell.GetComponentsInChildren<UnityEngine.UI.Text>().Single(t => t.name == "day").text);
            // Deactivating the panel keeps the next case's FindObjectsOfType from picking up this
            // case's inactive cells.
            UnityEngine.Object.FindObjectOfType<UiDailyRevenue>().gameObject.SetActive(false);
        }
    }
}
