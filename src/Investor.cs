/*
 * A coroutine loop waits a random number of minutes and calls Show, unless the player turned the
 * investor off, a boss fight runs, or a box or panel is on screen. Show draws a bonus kind by
 * weight and opens the investor box. The button pressed, then the rewarded video's result, choose
 * between free crystals and the drawn bonus. Every bonus given ends in BonusTaken, which counts
 * it, saves and reports it.
 */
using System;
using System.Collections;
using BigNumber;
using I2.Loc;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The investor drops in every InvestorEveryMin..Max minutes, unless the player turned him off,
/// and offers a bonus for a rewarded video: crystals, double revenue for some hours, or the
/// revenue of all buildings at once. Refusing the video still gives the free crystals. The bonus
/// kind is drawn with the weights in Chance, indexed by RevenueType.
/// </summary>
public class Investor : MonoBehaviour
{
    public enum RevenueType
    {
        Crystalls,
        DoubleRevenue,
        FastMoney
    }

    /// <summary>
    /// Order follows RevenueType; the weights need not sum to 1, since Show scales its roll by
    /// their sum.
    /// </summary>
    [SerializeField] private float[] _chance = { 0.4f, 0.3f, 0.3f };

    public float[] Chance
    {
        get { return _chance; }
        set { _chance = value; }
    }

    public static TimeSpan AdvRevenueDuration
    {
        get { return TimeSpan.FromHours(Game.Storage.Defaults.InvestorHoursDoubleRevenueForAdv); }
    }

    private IEnumerator Start()
    {
        while (true)
        {
            var defaults = Game.Storage.Defaults;
            // Minutes times 60 gives seconds; a skipped visit waits a whole new interval.
            yield return new WaitForSeconds(Random.Range(defaults.InvestorEveryMin, defaults.InvestorEveryMax) * 60f);
            if (Game.Storage.SaveData.IsInvestorDisabled || Game.Instance.Boss.Active || MessageBox.AnyMessageActive ||
                PanelManager.IsAnyVisible)
                continue;
            Show();
        }
    }

    public void Show()
    {
        // Example with the default weights: a roll of 0.55 is above 0.4, so 0.4 is taken off and
        // type becomes 1; 0.15 is not above 0.3, so DoubleRevenue is drawn.
        float roll = Random.value * Sum(_chance);
        int type = 0;
        // The loop never passes the last index, so a roll left over by float rounding lands on the
        // last kind.
        while (type < _chance.Length - 1 && roll > _chance[type])
        {
            roll -= _chance[type];
            type++;
        }
        Show((RevenueType) type);
    }

    public void Show(RevenueType type)
    {
        var defaults = Game.Storage.Defaults;
        FastBigNumber money;
        Game.AllBuildingRPS(out money, true);
        // Revenue per second times the set minutes gives that many minutes of income. It is worked
        // out here, when the box opens, for both the message text and the FastMoney grant.
        money *= defaults.InvestorFastMoneyTimeMinutes * 60;
        // Fills the {0} of the term named after the kind, e.g. "Msg/Investor/DoubleRevenue".
        string value = type == RevenueType.Crystalls ? defaults.InvestorCrystallsForAdv.ToString()
            : type == RevenueType.DoubleRevenue ? defaults.InvestorHoursDoubleRevenueForAdv.ToString()
            : money.MoneyFormat();
        SoundManager.PlayFeiShow();
        InvestorMessageBoxView.IsRewardedVideo = true;
        MessageBox.Show(MessageBox.ViewType.Investor, "Msg/Investor/Title",
            string.Format(LocalizationManager.GetTermTranslationOrNot("Msg/Investor/" + type), value),
            "Msg/Investor/SeeAdv", "Msg/Investor/Free", null, btn =>
            {
                // The second button, or 0 when the box hides by itself, gives the free crystals.
                if (btn != 1)
                {
                    GiveCrystals(defaults.InvestorCrystallsForFree);
                    return;
                }
                AdcAdManager.ShowRewardedAds(shown =>
                {
                    if (!shown)
                    {
                        // A failed video still gives the free crystals when its error box closes,
                        // whatever the button.
                        MessageBox.Show(MessageBox.ViewType.Investor, "Msg/Investor/Title", "Msg/Investor/AdvError",
                            null, null, null, i => GiveCrystals(defaults.InvestorCrystallsForFree));
                        return;
                    }
                    switch (type)
                    {
                        case RevenueType.Crystalls:
                            GiveCrystals(defaults.InvestorCrystallsForAdv);
                            // GiveCrystals already calls BonusTaken, so the shared call below is
                            // skipped.
                            return;
                        case RevenueType.DoubleRevenue:
                            // Restarts the period from now instead of adding to one still running.
                            BuildingInfo.AdvRevenueX2End = CoreExtensions.Now + AdvRevenueDuration;
                            break;
                        case RevenueType.FastMoney:
                            Game.Storage.Balance += money;
                            Game.Storage.Capital += money;
                            Game.Instance.SpawnFlyingMoney(Vector3.zero, money);
                            break;
                    }
                    BonusTaken();
                });
            });
    }

    private void GiveCrystals(int count)
    {
        ReferencesHolder.Instance.Crystalls.Animate(count, ReferencesHolder.Instance.ScreenCenter, AnimateCrystalls.Type.Crystalls);
        Game.Storage.Crystals += (uint) count;
        BonusTaken();
    }

    private static void BonusTaken()
    {
        var statistics = Game.Storage.SaveData.Statistics;
        statistics.InvestorBonusCount++;
        statistics.AchievementInvestorBonusCount++;
        Game.Storage.Save(false);
        SoundManager.PlayFeiWand();
        EventManager.OnAchievementUpdate(Achievement.Type.InvestorBonus);
        GoogleAchievementsController.ReportLucky();
    }

    private static float Sum(float[] values)
    {
        float sum = 0;
        for (int i = 0; i < values.Length; i++)
        {
            sum += values[i];
        }
        return sum;
    }
}
