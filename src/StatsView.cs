/*
 * Shows the player's economy figures in the stats panel: capital and its target, a power progress
 * bar, balance, revenue per second and per click, crystals, a double-revenue timer and a council
 * vote countdown. Money and building events from EventManager drive most refreshes, and Awake
 * subscribes to them while OnDestroy removes each one. A coroutine polls every half second for
 * boost and fireman changes that come without an event. The first ShowWar call turns on the
 * countdown, and from then on the poll keeps it current.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using BigNumber;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class StatsView : MonoBehaviour
{
    [SerializeField]
    private Text _capital;

    [SerializeField]
    private Text _capitalCur;

    [SerializeField]
    private Text _capitalTarget;

    [SerializeField]
    private Text _rpc;

    [SerializeField]
    private Text _balance;

    [SerializeField]
    private Text _rps;

    [SerializeField]
    private Text _crystals;

    [SerializeField]
    private Text _crystalsHeader;
    [SerializeField]
    private Text _investorX2Timer;
    [SerializeField]
    private Text _powerPoints;

    [SerializeField]
    private Text _war;

    [SerializeField]
    private RectTransform _powerFill;

    [SerializeField]
    private Image _powerFillImage;

    [SerializeField]
    private Image _powerNotif;
    
    [SerializeField] 
    private ConcilRating _concilRating;

    /// <summary>
    /// These three flags keep the values from the previous poll, so the coroutine reacts only when
    /// a boost or fireman state changes.
    /// </summary>
    private bool _lastAdvX2 = false;
    private bool _lastRevenue24Hours = false;
    private bool _lastFiremanAny = false;
    
    /// <summary>
    /// Captured in Awake so the color can be restored after the pulsing tween has changed its
    /// alpha.
    /// </summary>
    private Color _fillInitColor;

    /// <summary>
    /// Real-time point before which StorageOnMoneyChanged skips recomputing the power bar.
    /// </summary>
    private float _nextPowerSliderUpdate;
    private Sequence _powerTweener;
    private RectTransform _warRect;
    private Image _warImage;
    private bool _warShown = false;
    
    public FastBigNumber RPS { get; private set; }

    public RectTransform BalanceTransform
    {
        // Returns the parent of the balance text, not the text itself, and casts it to
        // RectTransform.
        get { return (RectTransform) _balance.transform.parent; }
    }

    private void Awake()
    {
        EventManager.MoneyChanged += StorageOnMoneyChanged;
        EventManager.BuildingUpgraded += GameOnBuildingUpgraded;
        EventManager.AbilityTurboBuilding += EventManagerOnAbilityTurboBuilding;
        EventManager.AchievementUpdate += EventManagerOnAchievementUpdate;
        EventManager.AbilityMidas += StorageOnMoneyChanged;
        EventManager.CrystalsChanged += EventManagerOnCrystalsChanged;
        EventManager.Fireman += EventManagerOnFireman;

        // Must run before any tween changes the image color, or the restored color would carry a
        // faded alpha.
        _fillInitColor = _powerFillImage.color;

        // The bar starts empty until the first money refresh sets its real width.
        Vector2 size = _powerFill.sizeDelta;
        size.x = 0;
        _powerFill.sizeDelta = size;

        _war.text = string.Empty;
        _warRect = _war.rectTransform.parent as RectTransform;
        _warImage = _warRect.GetComponent<Image>();
        _warImage.enabled = false;

        
        // Starts the polling loop, which runs for as long as this component's coroutines keep
        // running.
        StartCoroutine(PollBoostsAndTimers());
    }

    private void OnDestroy()
    {
        EventManager.MoneyChanged -= StorageOnMoneyChanged;
        EventManager.BuildingUpgraded -= GameOnBuildingUpgraded;
        EventManager.AbilityTurboBuilding -= EventManagerOnAbilityTurboBuilding;
        EventManager.AchievementUpdate -= EventManagerOnAchievementUpdate;
        EventManager.AbilityMidas -= StorageOnMoneyChanged;
        EventManager.CrystalsChanged -= EventManagerOnCrystalsChanged;
        EventManager.Fireman -= EventManagerOnFireman;
        // Stops the looping pulse so it does not keep writing to the image after this view is
        // destroyed.
        _powerTweener.Kill();
    }

    private void EventManagerOnFireman()
    {
        // Fireman, turbo and investor-bonus changes all affect revenue, so each reuses the RPS
        // refresh.
        GameOnBuildingUpgraded(null);
    }

    private void EventManagerOnAchievementUpdate(Achievement.Type type)
    {
        if (type == Achievement.Type.InvestorBonus)
        {
            GameOnBuildingUpgraded(null);
        }
    }

    private void EventManagerOnCrystalsChanged()
    {
        _crystalsHeader.text = Game.Storage.Crystals.MoneyFormat();
    }

    private void EventManagerOnAbilityTurboBuilding()
    {
        GameOnBuildingUpgraded(null);
    }

    private void Start()
    {
        // Initial refresh in this order: revenue, council power, money texts, then crystals.
        GameOnBuildingUpgraded(null);
        Game.Instance.ConcilRating.CalcPower();
        StorageOnMoneyChanged();
        EventManagerOnCrystalsChanged();
    }

    private void GameOnBuildingUpgraded(BuildingInfo building, bool upgradedNow = false)
    {
        FastBigNumber totalRps = 0;
        // Sums the RPS of every building into totalRps and keeps it in the public RPS property.
        Game.AllBuildingRPS(out totalRps, true);
        RPS = totalRps;
        GoogleAchievementsController.ReportRentier();
        // Regex.Unescape turns escape sequences in the translation into real characters, and the
        // replacements then put CR and LF back to spaces to keep the text on one line.
        _rps.text = string.Format(Regex.Unescape(LocalizationManager.GetTermTranslation("StatsView/bRPS"))
            , totalRps.MoneyFormat(true)).Replace("\n", " ").Replace("\r", " ");

        // The _crystals text shows the game restart count through the "StatsView/Lvl" template.
        _crystals.text = string.Format(LocalizationManager.GetTermTranslation("StatsView/Lvl"), Game.Storage.SaveData.Statistics.GameRestartCount);
    }

    public int CalcPowerFill()
    {
        // Gives capital as a percent of the council threshold. With capital 50 and threshold 200,
        // 50*100/200 = 25. A null threshold gives 0.
        int fill;
        FastBigNumber capital = Game.Storage.Capital;
        FastBigNumber threshold = _concilRating.Threshold;
        if (threshold == null)
        {
            fill = 0;
        }
        else
        {
            // Capital is clamped to the threshold, so a non-negative capital yields at most 100. A
            // negative capital stays negative and gives a negative fill.
            if (capital > threshold)
            {
                capital = threshold;
            }

            FastBigNumber percent = (capital * 100) / threshold;
            // Keeps the conversion to int inside a small range. Anything at or above
            // short.MaxValue becomes 100.
            if (percent < short.MaxValue)
            {
                fill = FastBigNumber.ToInt32(percent);
            }
            else
            {
                fill = 100;
            }
        }

        return fill;
    }

    private void StorageOnMoneyChanged()
    {
        _powerPoints.text = Game.Storage.SaveData.Power.MoneyFormat();

        // Throttles the bar to one recompute every two real seconds, except when capital is zero.
        // The text updates below still run on every call.
        if (_nextPowerSliderUpdate < Time.realtimeSinceStartup || Game.Storage.Capital == 0)
        {
            _nextPowerSliderUpdate = Time.realtimeSinceStartup + 2;

            float fillWidth;
            FastBigNumber fill = CalcPowerFill();
            if (fill >= 100)
            {
                // 276 is the full bar width. A fill of 25 gives 25/100*276 = 69.
                fillWidth = 276;
                _powerFillImage.color = _fillInitColor;

                // A new pulse is built only if none is playing, so repeated full readings do not
                // stack tweens. It fades alpha to 0.5 and back to 1 in 0.5 s steps and loops
                // forever.
                if (_powerTweener == null || !_powerTweener.IsPlaying())
                {
                    _powerTweener = DOTween.Sequence();
                    _powerTweener.Append
                    (DOTween.ToAlpha(() => _powerFillImage.color, c => _powerFillImage.color = c, 0.5f, 0.5f)
                        .SetEase(Ease.OutSine));
                    _powerTweener.Append(
                        DOTween.ToAlpha(() => _powerFillImage.color, c => _powerFillImage.color = c, 1.0f, 0.5f)
                            .SetEase(Ease.OutSine));
                    _powerTweener.SetLoops(-1, LoopType.Restart);
                }
                _powerNotif.enabled = true;
            }
            else if (fill < 0)
            {
                // A negative fill draws an empty bar and clears the pulse and notification just as
                // the partial case does.
                fillWidth = 0;
                _powerTweener.Kill();
                _powerTweener = null;
                _powerFillImage.color = _fillInitColor;
                _powerNotif.enabled = false;
            }
            else
            {
                fillWidth = FastBigNumber.ToInt32(fill) / 100f * 276;

                _powerTweener.Kill();
                _powerTweener = null;
                _powerFillImage.color = _fillInitColor;
                _powerNotif.enabled = false;
            }

            Vector2 size = _powerFill.sizeDelta;
            size.x = fillWidth;
            _powerFill.sizeDelta = size;

        }

        _capital.text = LocalizationManager.GetTermTranslation("StatsView/CapitalTitle");
        _capitalCur.text = Game.Storage.Capital.MoneyFormat(true);
        if (_concilRating.Threshold != null)
        {
            // A null threshold shows "0" instead of a formatted target.
            _capitalTarget.text = _concilRating.Threshold.MoneyFormat(true);
        }
        else
        {
            _capitalTarget.text = "0";
        }

        GoogleAchievementsController.ReportCapitalist();

        // RPC gets the same unescaping as the RPS label but keeps any line breaks.
        _rpc.text = string.Format(Regex.Unescape(LocalizationManager.GetTermTranslation("StatsView/RPC")),
            Game.Storage.RevenuePerClick.MoneyFormat(true));
        _balance.text = Game.Storage.Balance.MoneyFormat();
    }
    
    private IEnumerator PollBoostsAndTimers()
    {
        _investorX2Timer.enabled = false;
        // Waits one frame before the first poll.
        yield return null;
        bool adX2Active = false;
        bool dayX2Active = false;
        while (true)
        {
            adX2Active = false;
            dayX2Active = false;
            if (BuildingInfo.AdvRevenueX2)
            {
                adX2Active = true;
            }

            // A change of either boost flag, on or off, triggers a revenue refresh so RPS includes
            // or drops the doubling.
            if (_lastAdvX2 != BuildingInfo.AdvRevenueX2)
            {
                GameOnBuildingUpgraded(null);
            }

            _lastAdvX2 = BuildingInfo.AdvRevenueX2;
            if (BuildingInfo.Revenue24HoursX2)
            {
                dayX2Active = true;
            }
            
            if (_lastRevenue24Hours!= BuildingInfo.Revenue24HoursX2)
            {
                GameOnBuildingUpgraded(null);
            }

            _lastRevenue24Hours = BuildingInfo.Revenue24HoursX2;

            if (adX2Active || dayX2Active)
            {
                if (!_investorX2Timer.enabled)
                {
                    _investorX2Timer.enabled = true;
                }

                DateTime end;

                // With both boosts active, the timer counts to the sooner end. If the 24-hour
                // boost ends later, the ad boost end is used.
                if (adX2Active && dayX2Active)
                {
                    if (BuildingInfo.Revenue24HoursX2End > BuildingInfo.AdvRevenueX2End)
                    {
                        end = BuildingInfo.AdvRevenueX2End;
                    }
                    else
                    {
                        end = BuildingInfo.Revenue24HoursX2End;
                    }
                }
                else if (adX2Active && !dayX2Active)
                {
                    end = BuildingInfo.AdvRevenueX2End;
                }
                else
                {
                    end = BuildingInfo.Revenue24HoursX2End;
                }

                // The second argument is the multiplier: 4 when both boosts stack, 2 when only one
                // is on.
                _investorX2Timer.text = string.Format(LocalizationManager.GetTermTranslation("StatsView/DoubleRevenue"),
                    (end - CoreExtensions.Now).ToProgressTime(), adX2Active && dayX2Active ? 4 : 2) ;
                
            }
            else
            {
                if (_investorX2Timer.enabled)
                {
                    _investorX2Timer.enabled = false;
                }
            }

            bool anyFireman = false;
            // Stops at the first building with an active fireman.
            for (int i = 0; i < Game.Instance.BuildingInfos.Length; i++)
            {
                if (Game.Instance.BuildingInfos[i].FiremanIsActive)
                {
                    anyFireman = true;
                    break;
                }
            }

            // EventManager.OnFireman is called only when "any fireman active" flips, not on every
            // poll.
            if (anyFireman != _lastFiremanAny)
            {
                EventManager.OnFireman();
            }

            _lastFiremanAny = anyFireman;
            
            // The countdown is refreshed here only after ShowWar has set _warShown.
            if (_warShown)
                UpdateTimeToVoting();
            
            yield return new WaitForSeconds(0.5f);
        }
    }

    private void UpdateTimeToVoting()
    {
        TimeSpan remaining;
        string color;
        string term;
        // In the reign state the countdown runs to the next vote in red. In the voting state it
        // runs to the end of voting in green. Any other case leaves the previous text unchanged.
        if (ConcilRating.TimeToVoting.TotalSeconds >= 0 && ConcilRating.ConcilInfo.state == ServerResponseConcilInfoRawData.State.reign)
        {
            remaining = ConcilRating.TimeToVoting;
            color = "red";
            term = "StatsView/VoteRemaining";
        }
        else if (ConcilVoting.TimeRemaining.TotalSeconds >= 0 && ConcilRating.ConcilInfo.state == ServerResponseConcilInfoRawData.State.voting)
        {
            term = "StatsView/VoteToEnd";
            color = "green";
            remaining = ConcilVoting.TimeRemaining;
        }
        else
        {
            return;
        }
                
        string time;
        // The day format is used only when more than a whole day remains. For example, 1 day 3
        // hours gives TotalDays 1.125. Exactly one day uses FormatLessDay. Both templates get
        // days, hours and minutes.
        if (remaining.TotalDays > 1)
        {
            time = string.Format(LocalizationManager.GetTermTranslation("StatsView/Format"), 
                remaining.Days, 
                remaining.Hours,
                remaining.Minutes);
        }
        else
        {
            time = string.Format(LocalizationManager.GetTermTranslation("StatsView/FormatLessDay"), 
                remaining.Days, 
                remaining.Hours,
                remaining.Minutes);
        }
        // Uses a Unity rich-text color tag, so the Text component must have rich text enabled for
        // the color to show.
        time = string.Format("<color={1}>{0}</color>", time, color);
        _war.text = string.Format(LocalizationManager.GetTermTranslation(term), time);
    }

    public void ShowWar()
    {
        if (_warShown)
        {
            return;
        }
        // The flag is set after this first update, so later calls return early and the polling
        // loop takes over the refreshes.
        UpdateTimeToVoting();
        _warShown = true;
        if (ConcilRating.TimeToVoting.TotalSeconds < 0)
        {
            return;
        }
        
        // The intro animation plays only after tutorial step 5 and only once the stored cooldown
        // has passed.
        if (CoreExtensions.Now > Game.Storage.SaveData.LastWarPopup && Game.Storage.SaveData.Statistics.TutorialStep >= 5)
        {
            // The banner starts enlarged and offset. The text is counter-scaled, so its net scale
            // is (1*2, 0.5*4) = (2, 2), which keeps it from stretching.
            _warRect.localScale = new Vector3(2, 4, 2);
            _warRect.anchoredPosition = new Vector2(165, 617);
            _war.rectTransform.localScale = new Vector3(1, 0.5f, 1);
            // After a 2 s delay, text and banner shrink back to scale one and slide to the anchor
            // origin over 2 s.
            _war.rectTransform.DOScale(Vector3.one, 2).SetDelay(2);
            _warRect.DOScale(Vector3.one, 2).SetDelay(2);
            _warRect.DOAnchorPos(Vector2.zero, 2).SetDelay(2);

            _warImage.enabled = true;
            // The dark backdrop at 0.83 alpha fades to clear over 1.5 s and is disabled when the
            // fade completes.
            _warImage.color = new Color(0, 0, 0, 0.83f);
            _warImage.DOColor(Color.clear, 1.5f).SetDelay(2).OnComplete(() =>
            {
                _warImage.enabled = false;
            });

            // Blocks the popup for the next 12 hours and saves at once so the cooldown is kept.
            Game.Storage.SaveData.LastWarPopup = CoreExtensions.Now + TimeSpan.FromHours(12);
            Game.Storage.Save();
        }
    }
}
