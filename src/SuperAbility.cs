/*
 * Base class for a timed ability button with four states: Ready, InUse, Restoring (cooldown) and
 * Unavailable (not yet bought). InitAbility must run first. It lets the subclass set Provider,
 * subscribes to upgrade, card and localization events, then derives the state from the stored
 * level and last-usage time. Update moves InUse and Restoring forward by comparing the current
 * time with LastUsage. Clicks buy the ability or call DoUse, which records the use and calls the
 * subclass's OnUse. OnEndUse runs when an effect should stop. Saved data is keyed by AbilityId.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class SuperAbility : MonoBehaviour, IPointerClickHandler
{
    public enum State
    {
        Ready,
        InUse,
        Restoring,
        Unavailable
    }

    [SerializeField]
    private Text _level;
    [SerializeField]
    private Text _timeLeft;
    /// <summary>
    /// Optional. Every use is null-checked, and it mirrors _timeLeft only while the ability is in
    /// use.
    /// </summary>
    [SerializeField]
    private Text _timeLeft2;
    [SerializeField]
    private Text _profit;
    [SerializeField]
    private Image _progress;
    /// <summary>
    /// Optional. It drains counter-clockwise during use, while _progress fills clockwise during
    /// cooldown.
    /// </summary>
    [SerializeField]
    private Image _progress2;
    [SerializeField]
    private Image _glowActive;
    [SerializeField]
    private Image _glowReady;
    [SerializeField]
    private RectTransform _glowActiveTransform;
    [SerializeField]
    private RectTransform _glowReadyTransform;
    public AbilityInfoProvider Provider;

    private Button _button;
    private Graphic[] _graphics;

    /// <summary>
    /// Only the CurrentState setter changes this, so the visuals always match the state.
    /// </summary>
    private State _currentState = State.Unavailable;

    private Color _inUseColor = Color.white;
    private Color _restoringColor = Color.yellow;

    /// <summary>
    /// A value of 0 or less means no override. A positive value set by DoUse replaces both
    /// UsageTime and LastUsage (through _lastUsageOverride) until OnEndUse resets it to -1.
    /// </summary>
    private int _usageTimeOverride = -1;
    private DateTime _lastUsageOverride;

    /// <summary>
    /// Must be assigned before any use, because InternalUse reads it without a null check.
    /// </summary>
    public static Dictionary<int, int> UsageCount { get; set; }

    protected abstract float CooldownTechBonus { get;  }

    /// <summary>
    /// Only tints the button's target graphic. OnPointerClick still receives clicks and decides
    /// what to do by state.
    /// </summary>
    private bool Interactable
    {
        set
        {
            _button.targetGraphic.color = value ? Color.white : Color.gray;
            
        }
    }

    protected State CurrentState
    {
        get { return _currentState; }
        // Each assignment reapplies the full visual setup, even when the state is unchanged. It
        // ends by refreshing the level text.
        set
        {
            _currentState = value;

            switch (CurrentState)
            {
                case State.Ready:
                    // Every entry into Ready raises the end-usage event, including the first
                    // derivation from saved data.
                    EventManager.OnSuperAbilityEndUsage(AbilityId);
                    Interactable = true;
                    _glowActive.enabled = false;
                    _glowReady.enabled = true;
                    _glowReady.DOKill();
                    _glowReady.SetAlpha(0.5f);
                    // The glow fades between 0.5 and 0 over 4 s, back and forth without end.
                    // Jumping to realtimeSinceStartup % 8 (one full 8 s round trip) keeps all
                    // abilities pulsing in phase. At 13 s of real time the tween starts at 5 s,
                    // which is 1 s into fading back in.
                    _glowReady.DOFade(0, 4).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).Goto(Time.realtimeSinceStartup % 8, true);
                    _progress.enabled = false;
                    _level.enabled = true;
                    _timeLeft.enabled = false;
                    if (_timeLeft2 != null)
                    {
                        _timeLeft2.enabled = false;
                    }
                    break;
                case State.InUse:
                    Interactable = true;
                    _glowActive.enabled = true;
                    _glowReady.enabled = false;
                    _glowReady.DOKill();

                    _glowActiveTransform.DOKill();
                    _glowActiveTransform.Spin(1, 1.2f);

                    _progress.enabled = false;
                    if (_progress2 != null)
                    {
                        _progress2.enabled = true;
                        _progress2.fillClockwise = false;
                        _progress2.fillAmount = 1;
                        _progress2.color = _inUseColor;
                    }
                    _level.enabled = true;
                    _timeLeft.enabled = true;
                    if (_timeLeft2 != null)
                    {
                        _timeLeft2.enabled = true;
                    }
                    break;
                case State.Restoring:
                    // A reset flag of 1 is cleared here and saved, and the last use is pushed back
                    // by the full cycle as Update does, so the cooldown reads as already finished.
                    if (Game.Storage.SaveData.SuperAbilityResetTime.ContainsKey(AbilityId) && Game.Storage.SaveData.SuperAbilityResetTime[AbilityId] == 1)
                    {
                        Game.Storage.SaveData.SuperAbilityResetTime[AbilityId] = 0;
                        Game.Storage.SuperAbilityLastUsage[AbilityId] = CoreExtensions.Now - TimeSpan.FromSeconds(UsageTime + CooldownTime);
                        Game.Storage.Save();
                    }
                    Interactable = false;
                    _glowActive.enabled = false;
                    _glowReady.enabled = false;
                    _glowReady.DOKill();
                    _glowActiveTransform.DOKill();
                    _progress.enabled = true;
                    _progress.fillClockwise = true;
                    _progress.fillAmount = 0;
                    _progress.color = _restoringColor;
                    _level.enabled = true;
                    _timeLeft.enabled = true;
                    if (_timeLeft2 != null)
                    {
                        _timeLeft2.enabled = false;
                    }

                    // During tutorial step 7 with this ability at level 1, cooldown opens the
                    // crystals-shop tutorial. It opens at once if the level loaded over 10 s ago,
                    // otherwise 5 s later through Invoke by method name.
                    if (Game.Storage.SaveData.Statistics.TutorialStep == 7 && Game.Storage.SuperAbilityLevel[AbilityId] == 1)
                    {
                        if (Time.timeSinceLevelLoad > 10)
                            TutorialManager.Instance.TutorialGetCrystalsShop();
                        else
                            TutorialManager.Instance.Invoke("TutorialGetCrystalsShop", 5);
                    }

                    break;
                case State.Unavailable:
                    Interactable = false;
                    _glowActive.enabled = false;
                    _glowReady.enabled = false;
                    _glowReady.DOKill();
                    _glowActiveTransform.DOKill();
                    _progress.enabled = false;
                    _level.enabled = false;
                    _timeLeft.enabled = false;
                    if (_timeLeft2 != null)
                    {
                        _timeLeft2.enabled = false;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            _level.text = Level.ToString();
        }
    }

    public bool IsReady
    {
        // An active ability also counts as ready.
        get { return CurrentState == State.Ready || CurrentState == State.InUse; }
    }

    public State AbilityState
    {
        get { return CurrentState; }
    }

    public bool InUse
    {
        get { return CurrentState == State.InUse; }
    }

    public int Level
    {
        get
        {
            // A stored level of 0 means not bought but reads as 1 here, so timings and Profit
            // always use a valid level. Code that tests for purchase reads the stored value
            // directly.
            var level = Game.Storage.SuperAbilityLevel[AbilityId];
            return level > 0 ? level : 1;
        }
    }

    protected int CooldownTime
    {
        get
        {
            // The law factor applies only when the current law's bonus targets ability cooldown
            // and its EndTime, compared in UTC, has not passed.
            float lawFactor = 1;
            var lawBonus = Game.Storage.SaveData.CurrentLaw;
            if (lawBonus != null)
            {
                if (lawBonus.BonusType == LawBonusType.SuperAbilityCooldownTime)
                {
                   if (lawBonus.EndTime >= CoreExtensions.Now.ToUniversalTime())
                    {
                        lawFactor = lawBonus.Value;
                    }
                }                
            }

            // Example: a 600 s base × global bonus 0.9 × law 0.5 × ability bonus 1 gives 270 s,
            // truncated to whole seconds.
            return (int)(Provider.GetCooldownTime(Level) * TechCardManager.CooldownTimeBonus * lawFactor * CooldownTechBonus);
        }
    }

    public int UsageTime
    {
        get
        {
            if (_usageTimeOverride > 0)
                return _usageTimeOverride;
            return Provider.GetUsageTime(Level);
        }
    }

    private DateTime LastUsage
    {
        get
        {
            if (_usageTimeOverride > 0)
                return _lastUsageOverride;
            return Game.Storage.SuperAbilityLastUsage[AbilityId];
        }
    }

    public DateTime ReadyAt
    {
        // Example: a use started at time T with 30 s of usage and 270 s of cooldown is ready at T
        // + 300 s.
        get { return LastUsage + TimeSpan.FromSeconds(UsageTime + CooldownTime); }
    }

    public void InitAbility()
    {
        // Init comes first because Provider is needed by the state derivation at the end. _button
        // must be set before any state change touches Interactable.
        Init();
        EventManager.AbilityUpgraded += EventManagerOnAbilityUpgraded;
        EventManager.CardBought += EventManagerOnAbilityUpgraded;
        LocalizationManager.OnLocalizeEvent += LocalizationManagerOnOnLocalizeEvent;
        _button = GetComponent<Button>();
        _graphics = GetComponentsInChildren<Graphic>();

        EventManagerOnAbilityUpgraded();
    }

    /// <summary>
    /// Unsubscribes from the static events so that events raised after destruction do not reach
    /// this component.
    /// </summary>
    private void OnDestroy()
    {
        EventManager.AbilityUpgraded -= EventManagerOnAbilityUpgraded;
        EventManager.CardBought -= EventManagerOnAbilityUpgraded;
        LocalizationManager.OnLocalizeEvent -= LocalizationManagerOnOnLocalizeEvent;
    }

    void LocalizationManagerOnOnLocalizeEvent()
    {
        _profit.text = Profit(Level);
    }

    /// <summary>
    /// Re-derives the state from saved data. It is also wired to card purchases because tech cards
    /// change the bonuses. Stored level 0 means Unavailable with any effect ended. Otherwise the
    /// state follows from comparing the current time with the end of usage and the end of cooldown.
    /// </summary>
    private void EventManagerOnAbilityUpgraded()
    {
        if (Game.Storage.SuperAbilityLevel[AbilityId] == 0)
        {
            CurrentState = State.Unavailable;
            OnEndUse();
            _profit.enabled = false;
        }
        else
        {
            _profit.enabled = true;
            _profit.text = Profit(Level);
            var now = CoreExtensions.Now;
            var useUpTo = LastUsage;
            useUpTo += TimeSpan.FromSeconds(UsageTime);
            if (useUpTo > now)
            {
                // OnUse reruns only on a transition into InUse. After a reload mid-use the state
                // starts as Unavailable, so the effect is reapplied. An upgrade during use does
                // not restart it or count another use.
                bool resumed = CurrentState != State.InUse;
                CurrentState = State.InUse;
                if (resumed)
                    InternalUse();
            }
            else if (useUpTo + TimeSpan.FromSeconds(CooldownTime) > now)
            {
                CurrentState = State.Restoring;
                // OnEndUse runs in both non-use branches, so any leftover effect or override is
                // cleared.
                OnEndUse();
            }
            else
            {
                CurrentState = State.Ready;
                OnEndUse();
            }

            if (Game.Storage.SaveData.Statistics.TutorialStep == 7 && Game.Storage.SuperAbilityLevel[AbilityId] == 1 && Time.realtimeSinceStartup > 5)
            {
                // During tutorial step 7 at level 1, once more than 5 s of real time have passed,
                // a click is simulated with null event data, which the click handler does not
                // read. It uses the ability if it is Ready, and then all panels are closed.
                OnPointerClick(null);
                PanelManager.CloseAll();
            }
        }
    }

    void Update()
    {
        var now = CoreExtensions.Now;
        switch (CurrentState)
        {
            case State.Ready:
            case State.Unavailable:
                break;
            case State.InUse:

                TimeSpan interval = now - LastUsage;
                // If LastUsage lies after the current time, the use ends at once instead of
                // showing a fill above 1.
                bool startsInFuture = interval.TotalSeconds < 0;
                // Example: 10 s into a 30 s use gives 1 - 10/30 ≈ 0.67 remaining.
                _progress.fillAmount = 1 - ((float)interval.TotalSeconds) / UsageTime;
                if (_progress2 != null)
                {
                    _progress2.fillAmount = 1 - ((float)interval.TotalSeconds) / UsageTime;
                }
                interval = TimeSpan.FromSeconds(UsageTime) - interval;
                _timeLeft.text = interval.ToShortProgressTime();
                if (_timeLeft2 != null)
                {
                    _timeLeft2.text = _timeLeft.text;
                }
                if (interval.TotalSeconds <= 0 || startsInFuture)
                {

                    // An ability whose level dropped to 0 during use becomes Unavailable rather
                    // than entering cooldown.
                    if (Game.Storage.SuperAbilityLevel[AbilityId] == 0)
                    {
                        CurrentState = State.Unavailable;
                    }
                    else
                    {
                        CurrentState = State.Restoring;
                    }
                    OnEndUse();
                }
                break;
            case State.Restoring:
                if (Game.Storage.SaveData.SuperAbilityResetTime.ContainsKey(AbilityId) && Game.Storage.SaveData.SuperAbilityResetTime[AbilityId] == 1)
                {
                    Game.Storage.SaveData.SuperAbilityResetTime[AbilityId] = 0;
                    Game.Storage.Save();
                    Game.Storage.SuperAbilityLastUsage[AbilityId] = now - TimeSpan.FromSeconds(UsageTime + CooldownTime);
                }
                // Time spent in cooldown, which is the current time minus (LastUsage + UsageTime).
                interval = now - TimeSpan.FromSeconds(UsageTime) - LastUsage;

                // A negative cooldown time, where usage has not finished by this measure, also
                // switches to Ready.
                if (interval.TotalSeconds < 0)
                {
                    CurrentState = State.Ready;
                }
                // Example: 90 s into a 270 s cooldown gives a fill of 0.33 and 180 s left.
                _progress.fillAmount = ((float)interval.TotalSeconds) / CooldownTime;
                interval = TimeSpan.FromSeconds(CooldownTime) - interval;
                 _timeLeft.text = interval.ToShortProgressTime();
                if (interval.TotalSeconds < 0)
                {
                    CurrentState = State.Ready;
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks while InUse or Restoring do nothing.
        switch (CurrentState)
        {
            case State.Unavailable:
                // Offers level 1 at its price. If confirmed without enough crystals, it shows the
                // shortfall: a price of 50 with 30 crystals shows 20 missing, and confirming that
                // opens the shop tutorial.
                BuyTutor.ShowAbility(transform, AbilityId, Provider.GetPrice(1).ToInt32(), buy =>
                {
                    if (!buy)
                        return;
                    if (Provider.GetPrice(1).ToUInt32() > Game.Storage.Crystals)
                    {
                        BuyTutor.ShowMissing(transform, BuyTutor.Currency.Crystalls, next =>
                        {
                            if (!next)
                                return;
                            TutorialManager.Instance.BuyTutorShop();
                        }, Provider.GetPrice(1).ToUInt32() - Game.Storage.Crystals);
                    }
                    else
                    {
                        Game.Storage.SuperAbilityLevel[AbilityId] = 1;
                        Game.Storage.Crystals -= Provider.GetPrice(1).ToUInt32();
                        // This event runs EventManagerOnAbilityUpgraded, which moves the state out
                        // of Unavailable now that the stored level is 1.
                        EventManager.OnAbilityUpgraded();
                        EventManager.OnCheckTasks();
                        EventManager.OnCrystalsChanged();
                        Game.Storage.Save();
                        ReferencesHolder.Instance.BuyTutor.HideAbility();
                    }
                });
                break;
            case State.Ready:
                DoUse();
                break;
        }
    }

    /// <summary>
    /// With the default -1, the use is stored as a normal one. Any other value leaves the stored
    /// last usage untouched, and only a positive value replaces the duration. Timing then runs from
    /// _lastUsageOverride.
    /// </summary>
    public void DoUse(int overrideUsageTime = -1)
    {
        _usageTimeOverride = overrideUsageTime;
        _lastUsageOverride = CoreExtensions.Now;

        // A normal use starts a new cycle, so a reset bought while the ability was ready is dropped.
        if (overrideUsageTime == -1)
        {
            Game.Storage.SuperAbilityLastUsage[AbilityId] = CoreExtensions.Now;
            Game.Storage.SaveData.SuperAbilityResetTime[AbilityId] = 0;
        }
        // A zero usage time goes straight to cooldown, but InternalUse still runs OnUse.
        if (UsageTime > 0)
        {
            CurrentState = State.InUse;
        }
        else
        {
            CurrentState = State.Restoring;
        }
        InternalUse();
        // Both statistics dictionaries must already contain AbilityId, or the increment throws.
        Game.Storage.SaveData.Statistics.SuperAbilityUsageCount[AbilityId]++;
        Game.Storage.SaveData.Statistics.AchievementSuperAbilityUsageCount[AbilityId]++;
        Game.Storage.Save();
        EventManager.OnSuperAbilityUsed(AbilityId);
        SoundManager.PlayActivateSuperAbility();
    }

    void InternalUse()
    {
        // Counts uses per ability in the shared static dictionary, starting at 1 on the first use,
        // then applies the effect.
        if (UsageCount.ContainsKey(AbilityId))
        {
            ++UsageCount[AbilityId];
        }
        else
        {
            UsageCount[AbilityId] = 1;
        }

        OnUse();
    }

    public abstract int AbilityId { get; }



    /// <summary>
    /// Returns the localized text describing the effect at the given level, shown in _profit.
    /// </summary>
    public abstract string Profit(int level);

    protected abstract void Init();
    protected abstract void OnUse();

    /// <summary>
    /// Can be called when no effect is active, for example on every re-derivation into Ready.
    /// Overrides call the base to clear the usage-time override.
    /// </summary>
    protected virtual void OnEndUse()
    {
        _usageTimeOverride = -1;
    }
}
