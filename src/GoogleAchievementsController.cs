/*
 * Reports game milestones to the active social platform as achievements. Each public Report method
 * reads a statistic from the game state, turns it into a percentage and passes it to
 * ReportProgress. ReportProgress drops the report when no user is signed in, rounds the value to
 * all-or-nothing and maps the enum to a platform achievement id. Callers can therefore report
 * partial progress freely, but only a value of at least 100 unlocks anything.
 */
using System;

public static class GoogleAchievementsController
{
    public enum Achievement
    {
        Multitap,
        Capitalist,
        Rentier,
        Lucky,
        Businessman,
        Sloth,
        Godfather,
        Fireman,
        Lvl1,
        Lvl3,
        Lvl5,
        Authority,
        Bully,
        Colonist
    }

    /// <summary>
    /// The percentage is TapCount / 10000 × 100. For example, 5000 taps give 50, which
    /// ReportProgress sends as 0, and 10000 taps give 100, which unlocks.
    /// </summary>
    public static void ReportMultitap()
    {
        var fraction = Game.Storage.SaveData.Statistics.TapCount / (float) 10000;

        ReportProgress(Achievement.Multitap, fraction * 100);
    }

    public static void ReportCapitalist()
    {
        // The target is 750 × 10^9, built as a long so the constant does not overflow int.
        const long maxValue = 750L * 1000 * 1000 * 1000;
        // The ratio is computed as a big number, then capped at 1000 by ToInt32 before it becomes
        // a float. For example, a capital of 375 × 10^9 gives 50, which is reported as 0.
        var procent = Game.Storage.Capital * 100 / maxValue;
        var totalProgress = ToInt32(procent) / 1f;

        ReportProgress(Achievement.Capitalist, totalProgress);
    }

    public static void ReportRentier()
    {
        const int maxValue = 250 * 1000 * 1000;
        // This follows the same scheme against 250 × 10^6 income per second, so an RPS of 250 ×
        // 10^6 or more gives 100 or above and unlocks.
        var procent = Game.Instance.StatsView.RPS * 100 / maxValue;
        var totalProgress = ToInt32(procent) / 1f;

        ReportProgress(Achievement.Rentier, totalProgress);
    }

    public static void ReportLucky()
    {
        var bonusCount = Game.Storage.SaveData.Statistics.InvestorBonusCount;
        // The bonus count itself is the percentage, so it takes 100 investor bonuses to reach the
        // unlock value.
        var procent = (bonusCount / 1.0f);

        ReportProgress(Achievement.Lucky, procent);
    }

    /// <summary>
    /// Four tiers share the restart count, unlocking at 1, 3, 5 and 10 restarts. For example, 4
    /// restarts unlock Lvl1 and Lvl3 and send 0 for the other two.
    /// </summary>
    public static void ReportInfluential()
    {
        var restartCount = Game.Storage.SaveData.Statistics.GameRestartCount;
        ReportProgress(Achievement.Lvl1, restartCount >= 1 ? 100 : 0);
        ReportProgress(Achievement.Lvl3, restartCount >= 3 ? 100 : 0);
        ReportProgress(Achievement.Lvl5, restartCount >= 5 ? 100 : 0);
        ReportProgress(Achievement.Authority, restartCount >= 10 ? 100 : 0);
    }

    /// <summary>
    /// The methods from here to ReportColonist report an event that has already happened, so they
    /// always send 100.
    /// </summary>
    public static void ReportBusinessman()
    {
        ReportProgress(Achievement.Businessman, 100);
    }

    public static void ReportAutocollector()
    {
        ReportProgress(Achievement.Sloth, 100);
    }

    public static void ReportWinFirstMafia()
    {
        ReportProgress(Achievement.Godfather, 100);
    }

    public static void ReportFireman()
    {
        ReportProgress(Achievement.Fireman, 100);
    }

    public static void ReportBully()
    {
        ReportProgress(Achievement.Bully, 100);
    }

    public static void ReportColonist()
    {
        ReportProgress(Achievement.Colonist, 100);
    }

    /// <summary>
    /// This is the common sink for every report. Nothing is sent unless Social.localUser is
    /// authenticated. Any enum value not handled in the switch throws ArgumentOutOfRangeException.
    /// </summary>
    private static void ReportProgress(Achievement achievement, float value)
    {
        if (!UnityEngine.Social.localUser.authenticated)
        {
            return;
        }
        // The platform receives only 0 or 100, so partial progress such as 99.9 is sent as 0.
        if (value < 100)
        {
            value = 0f;
        }
        else
        {
            value = 100f;
        }
        switch (achievement)
        {
            case Achievement.Multitap:
                UnityEngine.Social.Active.ReportProgress("YOUR_ACHIEVEMENT_ID_MULTITAP", value, Callback);
                break;
            case Achievement.Capitalist:
                UnityEngine.Social.Active.ReportProgress("YOUR_ACHIEVEMENT_ID_CAPITALIST", value, Callback);
                break;
            case Achievement.Rentier:
                UnityEngine.Social.Active.ReportProgress("YOUR_ACHIEVEMENT_ID_RENTIER", value, Callback);
                break;
            case Achievement.Lucky:
                UnityEngine.Social.Active.ReportProgress("YOUR_ACHIEVEMENT_ID_LUCKY", value, Callback);
                break;
            case Achievement.Lvl1:
                UnityEngine.Social.Active.ReportProgress("YOUR_ACHIEVEMENT_ID_LVL1", value, Callback);
                break;
            case Achievement.Businessman:
                UnityEngine.Social.Active.ReportProgress("YOUR_ACHIEVEMENT_ID_BUSINESSMAN", value, Callback);
                break;
            case Achievement.Sloth:
                UnityEngine.Social.Active.ReportProgress("YOUR_ACHIEVEMENT_ID_SLOTH", value, Callback);
                break;
            case Achievement.Godfather:
                UnityEngine.Social.Active.ReportProgress("YOUR_ACHIEVEMENT_ID_GODFATHER", value, Callback);
                break;
            case Achievement.Fireman:
                UnityEngine.Social.Active.ReportProgress("YOUR_ACHIEVEMENT_ID_FIREMAN", value, Callback);
                break;
            case Achievement.Lvl3:
                UnityEngine.Social.Active.ReportProgress("YOUR_ACHIEVEMENT_ID_LVL3", value, Callback);
                break;
            case Achievement.Lvl5:
                UnityEngine.Social.Active.ReportProgress("YOUR_ACHIEVEMENT_ID_LVL5", value, Callback);
                break;
            case Achievement.Authority:
                UnityEngine.Social.Active.ReportProgress("YOUR_ACHIEVEMENT_ID_AUTHORITY", value, Callback);
                break;
            case Achievement.Bully:
                UnityEngine.Social.Active.ReportProgress("YOUR_ACHIEVEMENT_ID_BULLY", value, Callback);
                break;
            case Achievement.Colonist:
                UnityEngine.Social.Active.ReportProgress("YOUR_ACHIEVEMENT_ID_COLONIST", value, Callback);
                break;
            default:
                throw new ArgumentOutOfRangeException("achievement", achievement, null);
        }
    }

    /// <summary>
    /// Ignores the completion result, so failed reports are neither retried nor logged.
    /// </summary>
    private static void Callback(bool success)
    {
    }

    /// <summary>
    /// Caps the big-number percentage at 1000 before converting it, so FastBigNumber.ToInt32 only
    /// ever sees values up to 1000.
    /// </summary>
    private static int ToInt32(BigNumber.FastBigNumber big)
    {
        if (big > 1000)
        {
            return 1000;
        }
        return BigNumber.FastBigNumber.ToInt32(big);
    }
}
