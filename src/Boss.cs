/*
 * Runs a timed boss round for one building: income from taps and from passive building income must
 * reach a FastBigNumber target before Defaults.MafiaTime seconds pass. Init resets the round,
 * computes or reuses the target, and starts the passive-income coroutine behind an intro
 * animation. Update runs the countdown and, on expiry, opens a lose dialog whose callback either
 * closes or restarts the round. Reaching the target calls Win, which saves and reports; after the
 * end animation it calls the caller's onWin with the new level and hides the parent panel. _win,
 * _animStart and _roundRunning together gate taps, the countdown and win checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BigNumber;
using I2.Loc;
using JetBrains.Annotations;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Event = Spine.Event;

public class Boss : MonoBehaviour
{
    /// <summary>
    /// Passive-income tick in seconds: _rpt is per-second income times this, so PassiveDamage adds
    /// income in roughly 30 small steps per second instead of one jump.
    /// </summary>
    private const float              Delta = 0.033f;
    [SerializeField]
    private Text                     _timer;
    [SerializeField]
    private Text                     _targetText;
    [SerializeField]
    private Text                     _cashText;
    [SerializeField]
    private Slider                   _progres;
    [SerializeField]
    private Slider                   _timeProgress;
    [SerializeField]
    private GameObject                _pif;
    [SerializeField]
    private GameObject _immersiveButton;
    [SerializeField]
    private SkeletonGraphic _mafiaAnim;

    private float CollectTime
    {
        get { return Game.Storage.Defaults.MafiaTime; }
    }

    private GameObject _gameObject;

    public bool Active
    {
        get
        {
            if (_gameObject == null)
            {
                _gameObject = transform.parent.gameObject;
            }
            return _gameObject.activeSelf;
        }
    }

    public FastBigNumber Target
    {
        get { return _target; }
    }

    private Action<BuildingInfo, int> _onWin;
    private BuildingInfo               _buildingInfo;
    private FastBigNumber              _sum;
    private FastBigNumber              _target;
    private FastBigNumber              _rps;
    private FastBigNumber              _rpt;
    private float                      _timeLeft;
    private bool                       _win;
    private bool _animStart;
    private bool _roundRunning;

    /// <summary>
    /// Opens and starts a round for building. onWin is later called with the building and the level
    /// to raise it to, both on a win and when a loss leaves the building below the boss level.
    /// </summary>
    public void Init(BuildingInfo building, Action<BuildingInfo, int> onWin)
    {
        _pif.SetActive(false);
        _roundRunning = true;
        transform.parent.gameObject.SetActive(true);
        _win = false;
        _onWin = onWin;
        _buildingInfo = building;

        _timeLeft = CollectTime;
        _sum = 0;
        _cashText.text = "0";
        _progres.value = 0;
        _timer.text = string.Format("{0:F1} {1}", _timeLeft, LocalizationManager.GetTermTranslation("SuperAbility/Secs"));
        // With a full timer this is 1 - 1 = 0, so the time bar starts empty and fills as time runs
        // out.
        _timeProgress.value = 1 - (_timeLeft / CollectTime);

        CalcTarget();

        var dParams = new Dictionary<string, object>();
        dParams.Add("BaseLvl", _buildingInfo.BaseLevel);
        dParams.Add("Lvl", _buildingInfo.Level);
        // The building name is split on '/' and the second segment is reported, so the name needs
        // at least one '/'.
        dParams.Add("Building", _buildingInfo.BuildingName.Split(new[] { '/' })[1]);
        AppMetrica.Instance.ReportEvent("Maffia:Start", dParams);
        RecalcRpt();
        // Stops the coroutines of any earlier round before starting new ones, so an old
        // PassiveDamage loop cannot keep adding to the reset _sum.
        StopAllCoroutines();
        _mafiaAnim.AnimationState.ClearTracks();

        var startAnimTime = _mafiaAnim.AnimationState.SetAnimation(0, "start", false).Animation.Duration;
        _animStart = true;
        StartCoroutine(PassiveDamage());
        StartCoroutine(StartIdleAnim(startAnimTime));
        MainCharacterAnimationController.MoveOutsideScreen(true);
    }

    public void CalcTarget(BuildingInfo info = null)
    {
        if (info != null)
        {
            _buildingInfo = info;
        }
        // Target = levelToMafia × (revenue at levelToMafia - 1 + (restarts + 1) × the building's
        // mafia factor at index Idx - 1). For example, levelToMafia 25, revenue 40, no restarts
        // and factor 10 give 25 × (40 + 10) = 1250. The result is cached on the building with its
        // base level, so retries and later openings reuse it until Win clears it.
        var levelToMafia = BuildingInfo.GetFirstLevelOfBaseLevel(_buildingInfo.BaseLevel + 1);
        if (_buildingInfo.LastMafiaLevel != _buildingInfo.BaseLevel + 1 || _buildingInfo.LastMafiaTarget == null)
        {
            var revenue = _buildingInfo.GetRevenueForTime(_buildingInfo.BeginGenerating, _buildingInfo.CollectionTime,
                levelToMafia - 1);
            _target = levelToMafia * (revenue + (Game.Storage.SaveData.Statistics.GameRestartCount + 1) *
                                       Game.Storage.Defaults.BuildingMafiaFactors[_buildingInfo.Idx - 1]);
            _buildingInfo.LastMafiaTarget = _target;
            _buildingInfo.LastMafiaLevel = _buildingInfo.BaseLevel + 1;
        }
        else
        {
            _target = _buildingInfo.LastMafiaTarget;
            Game.Storage.Save(false);
        }

        // The tech-card bonus is applied after caching, on every call, so the stored target is
        // kept without it.
        _target = _target.Multiply(TechCardManager.MafiaTargetBonus);

        _targetText.text = _target.MoneyFormat(true);
    }
    /// <summary>
    /// finish runs before the switch to the looping idle animation; clearing _animStart releases
    /// the timer, taps and passive income after the intro.
    /// </summary>
    private IEnumerator StartIdleAnim(float delay, Action finish = null)
    {
        yield return new WaitForSeconds(delay);
        if (finish != null)
        {
            finish();
        }
        _mafiaAnim.AnimationState.ClearTracks();
        _mafiaAnim.AnimationState.SetAnimation(0, "idle", true);
        _animStart = false;
    }
    private IEnumerator PassiveDamage()
    {
        // Runs while the component is active and enabled, and each pass adds one tick of building
        // income. When _rpt is zero it falls back to adding the full per-second _rps once a
        // second.
        while (isActiveAndEnabled)
        {
            while (_animStart)
            {
                yield return null;
            }
            if (_rpt.IsZero)
            {
                yield return new WaitForSeconds(1f);
                _sum += _rps;
            }
            else
            {
                yield return new WaitForSeconds(Delta);
                _sum += _rpt;
            }
            if (_win)
            {
                yield break;
            }
            // _roundRunning is false while the lose dialog is open, so income still builds up but no win
            // is checked until a retry resets _sum.
            if (_roundRunning)
            {
                UpdateUI();
                if (_sum >= _target)
                {
                    Win();
                }
            }
        }
    }

    private void Update()
    {
        if (_win)
        {
            return;
        }
        if (_animStart)
        {
            return;
        }
        if (_roundRunning == false)
        {
            return;
        }
        if (_pif.activeSelf == false)
        {
            _pif.SetActive(true);
        }
        // Counts real frame time down; the time bar shows the elapsed fraction, so 3 s left of 10
        // gives 0.7.
        _timeLeft -= Time.deltaTime;
        if (_timeLeft > 0)
        {
            _timer.text = string.Format("{0:F1} {1}", _timeLeft, LocalizationManager.GetTermTranslation("SuperAbility/Secs"));
            _timeProgress.value = 1 - (_timeLeft / CollectTime);
        }
        else if (_timeLeft > -1000)
        {
            // Runs once on expiry: the round and its coroutines stop, and the lose dialog opens
            // with OnLoseClosed as its callback. _timeLeft is then pushed far below -1000 so this
            // branch cannot fire again.
            _roundRunning = false;
            _pif.SetActive(false);
            StopAllCoroutines();
            var max = BuildingInfo.GetFirstLevelOfBaseLevel(_buildingInfo.BaseLevel + 1);
            // The Info2 text is used when the upgrade multiplier is above 1 and the building is
            // below max - 1. It names the level the building will be raised to, for example 49
            // when the next base level starts at 50.
            MessageBox.Show(MessageBox.ViewType.Boss,
                "Msg/Boss/Loose/Title",
                Game.Storage.SaveData.BuildingUpgradeCountMultiplier > 1 && (max - 1) > _buildingInfo.Level ? 
                string.Format(LocalizationManager.GetTermTranslation("Msg/Boss/Loose/Info2"), (max-1)) : 
                "Msg/Boss/Loose/Info",
                "Msg/Boss/Loose/Yes",
                "Msg/Boss/Loose/No",
                null,
                OnLoseClosed);
            _timeLeft = -1000000;

            var dParams = new Dictionary<string, object>();
            dParams.Add("BaseLvl", _buildingInfo.BaseLevel);
            dParams.Add("Lvl", _buildingInfo.Level);
            dParams.Add("Building", _buildingInfo.BuildingName.Split(new[] { '/' })[1]);
            AppMetrica.Instance.ReportEvent("Maffia:Fail", dParams);
        }
    }

    private void OnEnable()
    {
        _immersiveButton.SetActive(false);
        EventManager.SuperAbilityUsed += EventManagerOnSuperAbilityUsed;
        EventManager.SuperAbilityEndUsage += EventManagerOnSuperAbilityUsed;
        PvpEmoji.Gender = ServerResponsePvpRivalsRaw.Gender.m;
    }

    private void OnDisable()
    {
        _immersiveButton.SetActive(true);
        EventManager.SuperAbilityUsed -= EventManagerOnSuperAbilityUsed;
        EventManager.SuperAbilityEndUsage -= EventManagerOnSuperAbilityUsed;
        _pif.SetActive(false);
        Game.Storage.BalanceReservation = null;
    }

    private void EventManagerOnSuperAbilityUsed(int abilityId)
    {
        RecalcRpt();
    }

    private void RecalcRpt()
    {
        // Sums per-second income over all buildings into _rps and derives the per-tick _rpt; this
        // reruns on every super-ability start and end event.
        Game.AllBuildingRPS(out _rps, true, false);
        _rpt = _rps.Multiply(Delta);
    }

    private void OnLoseClosed(int choice)
    {
        // On a loss the building is still raised to the last level below the boss level if it is
        // lower; choice == 2 closes, any other choice restarts the round.
        var max = BuildingInfo.GetFirstLevelOfBaseLevel(_buildingInfo.BaseLevel + 1) - 1 ;
        if (max > _buildingInfo.Level)
        {
            _onWin(_buildingInfo, max);
        }
        if (choice == 2)
        {
            Close();
        }
        else
        {
            // A retry reuses the cached target, restarts the passive loop that was stopped on
            // expiry, and resets the timer and collected sum; Initialize resets _sum in place.
            CalcTarget();
            StartCoroutine(PassiveDamage());
            _roundRunning = true;
            _timeLeft = CollectTime;
            _timer.text = string.Format("{0:F1} {1}", _timeLeft, LocalizationManager.GetTermTranslation("SuperAbility/Secs"));
            _timeProgress.value = 1 - (_timeLeft / CollectTime);
            _sum.Initialize("0");
            _progres.value = 0;
            _cashText.text = _sum.MoneyFormat(true);
        }
    }

    public void OnPointerClick(BaseEventData eventData)
    {
        OnClick(((PointerEventData) eventData).position);
    }

    public void OnClick(Vector2 pos)
    {
        if (_win)
        {
            return;
        }
        if (_animStart)
        {
            return;
        }
        if (_roundRunning == false)
        {
            return;
        }

        var gain = Game.Instance.Tap(pos, false);
        _sum += gain;

        // The flag compares collected progress with the fraction of time left: 0.5 collected with
        // 0.3 of the time left passes true.
        PvpEmoji.ShowRandom(_progres.value > 1 - _timeProgress.value);
        // _animStart was checked above, so this always plays the tap animation and then returns to
        // idle.
        if (!_animStart)
        {
            _mafiaAnim.AnimationState.ClearTracks();
            var tapAnimTime = _mafiaAnim.AnimationState.SetAnimation(0, "tap", false).Animation.Duration;
            StartCoroutine(StartIdleAnim(tapAnimTime));
        }

        UpdateUI();

        if (_sum >= _target)
        {
            Win();
        }
    }

    private void UpdateUI()
    {
        var current = Mathf.Clamp01(_sum.DivideAprox(_target));
        _progres.value = current;
        _cashText.text = _sum.MoneyFormat(true);
    }

    private void Win()
    {
        // Setting _win and clearing _roundRunning stops the timer, taps and passive loop at once.
        // Clearing the cached mafia target makes the next boss for this building compute a fresh
        // one. The upgrade itself waits 0.75 s, until OnWinClosed.
        _win = true;
        _roundRunning = false;
        _pif.SetActive(false);
        _buildingInfo.LastMafiaLevel = 0;
        _buildingInfo.LastMafiaTarget = null;
        Game.Storage.SaveData.BossPassed = true;
        Game.Storage.Save(false);
        EventManager.OnCheckTasks();
        Invoke(nameof(OnWinClosed), 0.75f);

        var dParams = new Dictionary<string, object>();
        dParams.Add("BaseLvl", _buildingInfo.BaseLevel);
        dParams.Add("Lvl", _buildingInfo.Level);
        dParams.Add("Building", _buildingInfo.BuildingName.Split(new[] { '/' })[1]);
        AppMetrica.Instance.ReportEvent("Maffia:Complete", dParams);
        GoogleAchievementsController.ReportWinFirstMafia();
    }

    private void OnWinClosed()
    {
        StopAllCoroutines();

        _mafiaAnim.AnimationState.ClearTracks();
        var winAnimTime = _mafiaAnim.AnimationState.SetAnimation(0, "end", false).Animation.Duration;

        StartCoroutine(StartIdleAnim(winAnimTime, () =>
        {
            // After the end animation, onWin raises the level by the save's upgrade multiplier.
            // The flying text shows the new collection time as a percent of the old one, so going
            // from 10 to 8 gives 80.
            var oldCollectionTime = _buildingInfo.CollectionTime;
            _onWin(_buildingInfo, _buildingInfo.Level + Game.Storage.SaveData.BuildingUpgradeCountMultiplier);
            var newCollectionTime = _buildingInfo.CollectionTime;
            transform.parent.gameObject.SetActive(false);
            MainCharacterAnimationController.MoveOutsideScreen(false);

            var percent = newCollectionTime / oldCollectionTime * 100f;
            Game.Instance.SpawnFlyingMoney(Vector3.zero, string.Format(LocalizationManager.GetTermTranslation("BuildingUpgradeView/CollectionTimeProfit"),percent));

            // Advances tutorial step 5 only when the won building is Idx 1 and is now at level 25
            // or more.
            if (Game.Storage.SaveData.Statistics.TutorialStep == 5 && _buildingInfo.Idx == 1 && _buildingInfo.Level >= 25)
                    TutorialManager.Instance.SetTutorialStep(false);
        }));
    }

    [UsedImplicitly]
    public void Close()
    {
        // Cancels the round at once and reports the cancel. It then plays the end animation before
        // hiding the panel and dropping the building and callback, so Init is needed before the
        // panel is used again.
        _roundRunning = false;
        _pif.SetActive(false);
        var dParams = new Dictionary<string, object>();
        dParams.Add("BaseLvl", _buildingInfo.BaseLevel);
        dParams.Add("Lvl", _buildingInfo.Level);
        dParams.Add("Building", _buildingInfo.BuildingName.Split(new[] { '/' })[1]);
        AppMetrica.Instance.ReportEvent("Maffia:Cancel", dParams);

        StopAllCoroutines();

        _mafiaAnim.AnimationState.ClearTracks();

        var endAnimTime = _mafiaAnim.AnimationState.SetAnimation(0, "end", false).Animation.Duration;

        StartCoroutine(StartIdleAnim(endAnimTime, () =>
        {
            transform.parent.gameObject.SetActive(false);
            _buildingInfo = null;
            _onWin = null;
 
            MainCharacterAnimationController.MoveOutsideScreen(false);
        }));
    }
}
