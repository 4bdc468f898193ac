/*
 * Runs the player-versus-player map scene as one component. It polls the server for battle info,
 * shows rivals to pick from, starts attacks and defenses, and settles crystal and power results
 * into local storage. The PvpState setter sets the UI layout for each mode, refreshes the
 * battle-log badge and raises the static StateChanged event. Server replies come back through
 * callbacks that store PvpInfo, Rivals or the attack response and then change the state. A rival
 * set beforehand in the static OtherProfile or OtherRival makes Start open in Visit instead of
 * Idle. Most map swaps first cover the map with clouds and wait one second, so the city changes
 * while hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PvpManager : MonoBehaviour
{
    /// <summary>
    /// Set true only inside TournamentAttackPlayer's tween callback, and set false by the string
    /// AttackSelectedPlayer overload and on entering Idle. BattleBeginCallback reads it to skip the
    /// crystal charge, and the Attacking layout reads it to show the boosters panel.
    /// </summary>
    [NonSerialized, HideInInspector] public bool IsTournament;
    /// <summary>
    /// Reads the price straight from the latest server info, so it has a value only after a
    /// successful PvpGetInfo response has set PvpInfo.
    /// </summary>
    public int AttackCost { get { return PvpInfo.attack_price; } }

    /// <summary>
    /// Polling period in seconds. Each successful info response replaces it with the server's
    /// info_interval, and UpdateInfo clamps it to at least 5.
    /// </summary>
    private int _infoUpdateInterval = 20;
    /// <summary>
    /// Index into Rivals.data.rivals. NextRival and PrevRival may push it one step out of range,
    /// and ShowRival wraps it back before use.
    /// </summary>
    private int _selectedRival;
    /// <summary>
    /// True while ShowRivalRoutine swaps the displayed city, so Next and Prev taps are ignored
    /// until the final one-second wait has passed.
    /// </summary>
    private bool _switchingRival;
    /// <summary>
    /// Switched off while the camera re-centres before an attack request, so taps cannot start a
    /// second attack mid-tween.
    /// </summary>
    private EventSystem _eventSystem;

    [SerializeField, Header("UI")] private TournamentBoostManager _boostManager;
    [SerializeField] private Text _availableAttacks;
    [SerializeField] private Text _crystalls;
    [SerializeField] private Text _power;
    [SerializeField] private Image _flag;
    [SerializeField] private GameObject _offersButton;
    /// <summary>
    /// Cleared every time the state becomes Attacking, so both boost lists start empty for each
    /// battle.
    /// </summary>
    [HideInInspector]
    public readonly List<string> UsedBoosts = new List<string>();

    [HideInInspector]
    public readonly List<string> UsedBoostsFromLastSend = new List<string>();

    [SerializeField] private GameObject _powerPif;
    [SerializeField] private PvpUiAttacksAndDefeatsView _attacksAndDefeatsView;

    [SerializeField] private Text _battlesLogCount;
    [SerializeField] private GameObject _battlesLogButton;

    [SerializeField] private GameObject _step1;
    [SerializeField] private GameObject _step2;

    [SerializeField] private Text _attackCooldown;
    [SerializeField] private Text _attackFastBattleText;
    [SerializeField] private Button _attackBtn;
    [SerializeField] private Image _attackPlashka;
    [SerializeField] private Material _grayscale;

    [SerializeField, Header("Generic")] private PvpCloudController _cloudController;
    [SerializeField] private PvpCity _pvpCity;
    [SerializeField] private GameObject _backButton;
    [SerializeField] private GameObject _boostersPanel;
    [SerializeField] private MessageBoxView _messageBox;
    [SerializeField] private PvpDefenseTimer _defenseTimer;
    [SerializeField] private PvpShieldTimer _shieldTimer;
    [SerializeField] private PvpResults _pvpResults;
    [SerializeField] private ScrollRect _mapScrollRect;
    [SerializeField] private PinchZoom _mapZoom;

    [SerializeField, Header("Target selector")] private GameObject _tsBlock;
    [SerializeField] private RectTransform _tsInfo;
    [SerializeField] private RectTransform _tsCancel;
    [SerializeField] private RectTransform _tsNext;
    [SerializeField] private Text _tsCountdown;
    [SerializeField] private GameObject _attackButton;
    [SerializeField] private GameObject _leagueButton;
    [SerializeField] private Image _tsAvatar;
    [SerializeField] private Image _tsFlag;
    [SerializeField] private Text _tsNick;
    [SerializeField] private Text _tsPrice;
    [SerializeField] private Text _tsPower;
    [SerializeField] private Sprite _tsAvaMan;
    [SerializeField] private Sprite _tsAvaWoman;
    [SerializeField] private Button _tsAttackSelectedButton;
    [SerializeField] private GameObject _tsAttackSelectedButtonShield;
    [SerializeField] private Text _tsAttackSelectedButtonLabel;
    [SerializeField] private GameObject _tsAttackSelectedButtonCost;
    [SerializeField] private PvpClicker _clicker;
    [SerializeField] private GameObject _countryPif;
    [SerializeField] private PvpSyncPositions _syncPositions;

    /// <summary>
    /// Public backing field; writing it directly bypasses the property setter and leaves OtherRival
    /// unchanged.
    /// </summary>
    public static ServerResponseProfileSummaryRaw.Profile _otherProfile;
    public static ServerResponsePvpRivalsRaw.Rival OtherRival;

    /// <summary>
    /// Setting the profile clears OtherRival, so Start builds a fresh rival from the new profile.
    /// Any rival meant to go with it must be assigned after the profile.
    /// </summary>
    public static ServerResponseProfileSummaryRaw.Profile OtherProfile
    {
        get { return _otherProfile; }
        set
        {
            OtherRival = null;
            _otherProfile = value;
        }
    }

    public static event Action<State> StateChanged;

    /// <summary>
    /// Assigned in Awake. The static PerformRevenue reads Instance.AttackCost to refund canceled
    /// attacks.
    /// </summary>
    public static PvpManager Instance { get; private set; }

    /// <summary>
    /// Replaced only when the server returns a non-empty rival list without errors.
    /// </summary>
    private ServerResponsePvpRivalsRaw Rivals { get; set; }

    private ServerResponsePvpAttackRaw.Data CurBattleAttack { get; set; }

    public ServerResponsePvpInfoRaw.Data PvpInfo { get; private set; }

    /// <summary>
    /// The first in-progress defense battle found in the latest info response. Defense() sends its
    /// id. It is not cleared when a later response has no such battle.
    /// </summary>
    private ServerResponsePvpInfoRaw.Battle PvpDefendBattle { get; set; }

    public MessageBoxView MessageBox { get { return _messageBox; } }

    public PvpCity PvpCity { get { return _pvpCity; } }

    public OffersView OffersView { get; private set; }

    public PvpUiAttacksAndDefeatsView AttacksAndDefeatsView { get { return _attacksAndDefeatsView; } }

    public GameObject OffersButton { get { return _offersButton; } }

    public PvpDefenseTimer DefenseTimer { get { return _defenseTimer; } }

    public TournamentBoostManager BoostManager { get { return _boostManager; } }

    public bool MapHidden { get { return _cloudController.MapHidden; } }

    public PvpClicker Clicker { get { return _clicker; } }

    /// <summary>
    /// Возвращает или устанавливает значение таймера обратного отсчета перед атакой.
    /// </summary>
    public int CountDownBeforeAttack
    {
        get { return _countDownBeforeAttack; }
        private set
        {
            // Each assignment also writes the number to the countdown label, so the Attacking
            // sequence only has to set the value.
            _countDownBeforeAttack = value;
            _tsCountdown.text = _countDownBeforeAttack.ToString();
        }
    }

    /// <summary>
    /// Возвращает или устанавливает состояние пвп.
    /// </summary>
    public State PvpState
    {
        get { return _pvpState; }
        set
        {
            // Position syncing runs only while picking a target; every other state turns it off.
            // The attack flows also disable it directly before their server request.
            _syncPositions.enabled = value == State.SelectTarget;
            switch (value)
            {
                case State.Attacking:
                    _tsBlock.SetActive(true);

                    // The countdown is traced on a timeline. At 0s the label is set to 3 but stays
                    // hidden. At 1s the info panel finishes sliding in, the label appears and the
                    // clicker is initialised. At 2s the label shows 2, at 3s it shows 1, and at 4s
                    // it reaches 0 and is hidden.
                    CountDownBeforeAttack = 3;
                    // Disabled so the rival's attack button cannot send a second attack request
                    // during the battle.
                    _tsAttackSelectedButton.interactable = false;

                    var getReady = DOTween.Sequence();
                    // These two tweens are not part of the getReady sequence. They run in parallel
                    // with it, pushing the cancel and next buttons off screen.
                    _tsCancel.DOAnchorPosX(-500, 0.5f).SetEase(Ease.OutQuint);
                    _tsNext.gameObject.SetActive(true);
                    _tsNext.DOAnchorPosX(500, 0.5f).SetEase(Ease.OutQuint);
                    getReady.Append(_tsInfo.DOAnchorPosY(65, 1).SetEase(Ease.OutBack));
                    getReady.AppendCallback(() =>
                    {
                        _tsCountdown.enabled = true;
                        _clicker.gameObject.SetActive(true);
                        // _response is assigned in BattleBeginCallback just after this state
                        // change, which is about a second before this callback fires. It therefore
                        // already holds the new attack data here.
                        _clicker.Init(_response.data);
                    });
                    getReady.AppendInterval(1f)
                        .AppendCallback(() =>
                        {
                            CountDownBeforeAttack = 2;
                        });
                    getReady.AppendInterval(1f)
                        .AppendCallback(() =>
                        {
                            CountDownBeforeAttack = 1;
                        });
                    getReady.AppendInterval(1f)
                        .AppendCallback(() =>
                        {
                            CountDownBeforeAttack = 0;
                            _tsCountdown.enabled = false;
                        });
                    _attackButton.SetActive(false);
                    _leagueButton.SetActive(false);
                    _backButton.SetActive(false);
                    _defenseTimer.gameObject.SetActive(false);
                    _shieldTimer.gameObject.SetActive(false);
                    _countryPif.SetActive(false);
                    _powerPif.SetActive(false);
                    // The boosters panel is visible during an attack only in tournament battles.
                    _boostersPanel.SetActive(IsTournament);
                    _boostManager.ShowShop(false);
                    UsedBoosts.Clear();
                    UsedBoostsFromLastSend.Clear();
                    break;
                // The clicker is shown here, but Defense initialises it only after setting this
                // state.
                case State.Defending:
                    CountDownBeforeAttack = 0;
                    _tsBlock.SetActive(false);
                    _attackButton.SetActive(false);
                    _leagueButton.SetActive(false);
                    _backButton.SetActive(false);
                    _clicker.gameObject.SetActive(true);
                    _defenseTimer.gameObject.SetActive(false);
                    _shieldTimer.gameObject.SetActive(true);
                    _countryPif.SetActive(false);
                    _powerPif.SetActive(false);
                    _boostersPanel.SetActive(false);
                    break;
                case State.Idle:
                    // _pvpState still holds the previous state at this point, because it is
                    // written only after the switch. Returning from an attack leaves the clicker's
                    // HQ stage unchanged; any other way into Idle resets it to full. On the very
                    // first assignment the field holds its default value, Attacking, so no reset
                    // happens then.
                    if (_pvpState != State.Attacking)
                        _clicker.SetHQ(PvpClicker.HqStages.HQ100);
                    _tsBlock.SetActive(false);
                    _attackButton.SetActive(true);
                    _leagueButton.SetActive(true);
                    _backButton.SetActive(true);
                    _clicker.gameObject.SetActive(false);
                    _defenseTimer.gameObject.SetActive(true);
                    _shieldTimer.gameObject.SetActive(true);
                    _countryPif.SetActive(true);
                    _powerPif.SetActive(false);
                    _boostersPanel.SetActive(true);

                    _boostManager.ShowShop(true);

                    // Ends every boost still in use when the player returns to the map; a null
                    // boost array is skipped.
                    if (_boostManager.Boosts != null)
                        for (var b = 0; b < _boostManager.Boosts.Length; b++) _boostManager.Boosts[b].EndUse();
                    IsTournament = false;

                    // The league check runs on every return to Idle and also after each info
                    // response. It stores the league it saw, so its dialog appears once per league
                    // change.
                    ShowLeagueResultsIfNeeded();
                    break;
                case State.SelectTarget:
                    _tsCountdown.enabled = false;
                    _tsBlock.SetActive(true);
                    // Tweens left over from the Attacking layout are killed first, or they would
                    // keep moving these panels after the snap. The info panel is parked at y 700
                    // and the buttons return to x ±80.
                    _tsInfo.DOKill();
                    _tsInfo.anchoredPosition = Vector2.up * 700;
                    _tsCancel.DOKill();
                    _tsCancel.anchoredPosition = new Vector2(80, 120);
                    _tsNext.gameObject.SetActive(true);
                    _tsNext.DOKill();
                    _tsNext.anchoredPosition = new Vector2(-80, 120);
                    _attackButton.SetActive(false);
                    _leagueButton.SetActive(false);
                    _backButton.SetActive(false);
                    _clicker.gameObject.SetActive(false);
                    _defenseTimer.gameObject.SetActive(false);
                    _shieldTimer.gameObject.SetActive(false);
                    _countryPif.SetActive(false);
                    _powerPif.SetActive(true);
                    _boostersPanel.SetActive(false);
                    break;
                case State.Visit:
                    _tsCountdown.enabled = false;
                    _tsBlock.SetActive(true);
                    _tsInfo.DOKill();
                    _tsInfo.anchoredPosition = Vector2.up * 700;
                    _tsCancel.DOKill();
                    _tsCancel.anchoredPosition = new Vector2(80, 120);
                    // Only one rival is visited, so the next-rival button is hidden.
                    _tsNext.gameObject.SetActive(false);
                    _attackButton.SetActive(false);
                    _leagueButton.SetActive(false);
                    _backButton.SetActive(false);
                    _clicker.gameObject.SetActive(false);
                    _defenseTimer.gameObject.SetActive(false);
                    _shieldTimer.gameObject.SetActive(false);
                    _countryPif.SetActive(false);
                    _powerPif.SetActive(true);
                    _boostersPanel.SetActive(false);
                    break;
                default:
                    // An unknown value throws before _pvpState changes, so the old layout and
                    // state remain.
                    throw new ArgumentOutOfRangeException("value", value, null);
            }
            // Written after the switch so that the cases can compare against the previous state.
            _pvpState = value;
            // The log button is shown only when PvpState is Idle, so it must be refreshed after
            // the field update.
            UpdateLogsCount();
            OnStateChanged(value);
        }
    }

    private void Awake()
    {
        // Singleton reference; a later Awake from another instance would replace it.
        Instance = this;
        OffersView = GetComponentInChildren<OffersView>(true);
        _eventSystem = FindObjectOfType<EventSystem>();
        FindObjectOfType<SoundManager>().Init();
        // The polling loop starts here, apart from Start, and makes its first request only after
        // one full interval.
        StartCoroutine(UpdateInfo());
        // Paired with the unsubscribe in OnDestroy, so a destroyed scene no longer receives
        // crystal updates.
        EventManager.CrystalsChanged += UpdateUI;
        UpdateUI();

        // The offers button stays hidden and offers are requested whenever the cached list is null
        // or empty.
        if (ServerApi.Offers == null || ServerApi.Offers.Count == 0)
        {
            OffersButton.SetActive(false);
            ServerApi.GetOffers();
        }

        // The callback ignores the result.
        ServerApi.ConcilInfo(data => { });
    }

    private void OnDestroy()
    {
        EventManager.CrystalsChanged -= UpdateUI;
    }

    private void UpdateUI()
    {
        _crystalls.text = Game.Storage.Crystals.MoneyFormat();
        _power.text = Game.Storage.SaveData.Power.MoneyFormat();

        var countryCode = StorageHolder.Storage.SaveData.CountryCode;

        // The flag is loaded from Resources only when the current sprite's name differs from the
        // saved country code, ignoring case. For example, a sprite named "DE" with code "de" is
        // kept.
        if (_flag.sprite == null || !string.Equals(_flag.sprite.name, countryCode, StringComparison.InvariantCultureIgnoreCase))
            _flag.sprite = Resources.Load<Sprite>("FlagsISO/" + countryCode);
    }

    /// <summary>
    /// Called about once per second from Update and after every info response. A positive remaining
    /// time greys out and locks the attack button and shows the countdown. Otherwise the button is
    /// unlocked and the free-attack count is shown.
    /// </summary>
    private void UpdateCooldown()
    {
        var cooldown = Game.Storage.SaveData.AttackCooldownEndAt - CoreExtensions.UnbiasedNowServer;
        if (cooldown.TotalSeconds > 0)
        {
            _attackFastBattleText.gameObject.SetActive(false);
            _attackCooldown.text = cooldown.ToProgressTime();
            _attackCooldown.gameObject.SetActive(true);
            _attackBtn.image.material = _grayscale;
            _attackBtn.interactable = false;
            _availableAttacks.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            // Resetting to default(DateTime) marks "no cooldown", the same value UpdatePvpInfo
            // writes when the player is below the attack limit.
            Game.Storage.SaveData.AttackCooldownEndAt = new DateTime();
            _attackFastBattleText.gameObject.SetActive(true);
            _attackCooldown.text = string.Empty;
            _attackCooldown.gameObject.SetActive(false);
            _attackBtn.image.material = null;
            _attackBtn.interactable = true;
            _availableAttacks.transform.parent.gameObject.SetActive(true);

            int runningAttacks = 0;
            if (PvpInfo != null && PvpInfo.battles != null)
            {
                for (int i = 0; i < PvpInfo.battles.Length; i++)
                {
                    var battle = PvpInfo.battles[i];
                    if (battle.type != ServerResponsePvpInfoRaw.BattleType.attack ||
                        battle.status != ServerResponsePvpInfoRaw.BattleStatus.in_progress) continue;
                    runningAttacks++;
                }

                // Free attacks are the server limit plus the tech-card bonus minus attacks still
                // in progress. For example, a max of 3, a bonus of 1 and 2 running attacks shows
                // "2".
                _availableAttacks.text = (PvpInfo.max_attacks + TechCardManager.PvpAttacksBonus - runningAttacks).ToString("0");
            }
            else
            {
                _availableAttacks.text = "0";
            }
        }
    }

    /// <summary>
    /// True when Start is run again through StartStart. On the next Visit it makes
    /// ShowRivalRoutineVisit skip its own cloud cover, and that routine then resets it.
    /// </summary>
    private bool _secondStartLaunch;
    private int _countDownBeforeAttack;
    private ServerResponsePvpAttackRaw _response;
    /// <summary>
    /// Its default value is the first enum member, Attacking. Until Start assigns a state,
    /// UpdatePvpInfo therefore returns early.
    /// </summary>
    private State _pvpState;
    private bool _firstClicked;
    private float _firstClickedTimer;
    /// <summary>
    /// Drives the two-tap confirmation on the attack button. The first tap shows step 2 and arms a
    /// 5-second window in unscaled real time, which Update closes. For example, a tap at 10.0s
    /// expires once realtimeSinceStartup passes 15.0s.
    /// </summary>
    private bool FirstClicked
    {
        get { return _firstClicked; }
        set
        {
            _firstClicked = value;
            _step1.SetActive(!value);
            _step2.SetActive(value);
            if (value) _firstClickedTimer = Time.realtimeSinceStartup + 5;
            else _firstClickedTimer = 0;
        }
    }

    /// <summary>
    /// Runs the scene entry flow again, taking the re-run path in Start.
    /// </summary>
    public void StartStart()
    {
        _secondStartLaunch = true;
        StartCoroutine(Start());
    }

    /// <summary>
    /// Unity runs this once on scene start; StartStart and StartErrorOnClose run it again. A re-run
    /// covers the map and waits one second. The first run covers it with HideMap(true) and does not
    /// wait.
    /// </summary>
    private IEnumerator Start()
    {
        if (_secondStartLaunch)
        {
            _cloudController.HideMap(false);
            yield return new WaitForSeconds(1);
        }
        else
        {
            _cloudController.HideMap(true);
        }

        yield return null;
        yield return null;

        // A rival can be handed in from outside. When only a profile is set, a Rival is built from
        // its fields so that the visit and attack code can use a single type.
        if (OtherProfile != null || OtherRival != null)
        {
            if (OtherRival == null)
            {
                OtherRival = new ServerResponsePvpRivalsRaw.Rival
                {
                    Hash = OtherProfile.hash,
                    country = OtherProfile.country,
                    gender = (ServerResponsePvpRivalsRaw.Gender) OtherProfile.gender,
                    name = OtherProfile.name,
                    power = OtherProfile.power,
                    ShieldUntil = OtherProfile.ShieldUntil
                };
            }

            // The info refresh here does not reveal the map; ShowRivalRoutine does that once the
            // remote city is in place.
            PvpState = State.Visit;
            StartCoroutine(ShowRivalRoutineVisit(OtherRival));
            UpdatePvpInfo();
        }
        else
        {
            PvpState = State.Idle;
            _pvpCity.SetToLocal();
            // With fromStart true, a successful response reveals the map, and a failed one shows
            // the retry or back-to-game dialog.
            UpdatePvpInfo(true);
        }
    }

    /// <summary>
    /// Polls forever. For example, an info_interval of 0 still waits 5 seconds. Only
    /// StopAllCoroutines or destruction of the object ends the loop.
    /// </summary>
    private IEnumerator UpdateInfo()
    {
        while (true)
        {
            yield return new WaitForSeconds(Mathf.Max(_infoUpdateInterval, 5));
            UpdatePvpInfo();
        }
    }

    /// <summary>
    /// Compares battles, in ascending id order, against LastRewardedBattleIds, which maps a battle
    /// id to the status already settled locally. A stored defeat that is now a win is un-recorded
    /// and queued again. A stored win that is now a defeat takes the losses back. Unrecorded
    /// finished battles other than wins and overdue ones are settled silently.
    /// </summary>
    private void GetSilentReward()
    {
        bool dirty = false;
        var sortedBattles = new List<ServerResponsePvpInfoRaw.Battle>(PvpInfo.battles);
        sortedBattles.Sort((a, b) => a.id.CompareTo(b.id));
        for (int i = 0; i < sortedBattles.Count; i++)
        {
            ServerResponsePvpInfoRaw.Battle battle = sortedBattles[i];
            ServerResponsePvpInfoRaw.BattleStatus status;
            var alreadySeen = Game.Storage.SaveData.LastRewardedBattleIds.TryGetValue((uint) battle.id, out status);

            if (alreadySeen && status == ServerResponsePvpInfoRaw.BattleStatus.defeat &&
                battle.status == ServerResponsePvpInfoRaw.BattleStatus.win)
            {
                // Removing the record and clearing taken means this battle is no longer treated as
                // settled, so its win can be collected again.
                battle.taken = false;
                Game.Storage.SaveData.LastRewardedBattleIds.Remove((uint) battle.id);
                PvpUiNotificationManager.Instance.AddToQueue(battle);
            }
            else if (alreadySeen && status == ServerResponsePvpInfoRaw.BattleStatus.win &&
                     battle.status == ServerResponsePvpInfoRaw.BattleStatus.defeat)
            {
                // The defeat is settled here, so it is kept as such and not settled again.
                Game.Storage.SaveData.LastRewardedBattleIds[(uint) battle.id] = battle.status;
                PvpUiNotificationManager.Instance.AddToQueue(battle);

                // Losses are clamped at zero because the stored values are unsigned. For example,
                // 30 power minus a battle power of 50 leaves 0, not a wrapped value. A defense
                // loss costs both crystals and power; an attack loss costs only power.
                if (battle.type == ServerResponsePvpInfoRaw.BattleType.defense)
                {
                    if (Game.Storage.Crystals >= battle.crystals)
                        Game.Storage.Crystals -= (uint) battle.crystals;
                    else
                        Game.Storage.Crystals = 0;

                    if (Game.Storage.SaveData.Power >= battle.power)
                        Game.Storage.SaveData.Power -= (uint) battle.power;
                    else
                        Game.Storage.SaveData.Power = 0;
                }
                else
                {
                    if (Game.Storage.SaveData.Power >= battle.power)
                        Game.Storage.SaveData.Power -= (uint) battle.power;
                    else
                        Game.Storage.SaveData.Power = 0;
                }
                EventManager.OnCrystalsChanged();
            }
            else if (!(battle.status == ServerResponsePvpInfoRaw.BattleStatus.in_progress || battle.status == ServerResponsePvpInfoRaw.BattleStatus.win ||
                       battle.status == ServerResponsePvpInfoRaw.BattleStatus.overdue))
            {
                if (!alreadySeen)
                {
                    Logger.Info("<color=yellow>[Battle Reward] Perform revenue for battle #{0}</color>", battle.id);
                    PerformRevenue(battle, Vector3.zero, true);
                    Game.Storage.SaveData.LastRewardedBattleIds.Add((uint) battle.id, battle.status);
                    dirty = true;
                }
            }
        }
        // Only newly recorded battles trigger a save. The two reversal branches change the
        // dictionary without setting dirty.
        if (dirty)
        {
            Game.Storage.Save(true);
        }
    }

    public void UpdateLogsCount()
    {
        // It is compared with taken, so battles with taken == true are skipped.
        const bool skipWhenTaken = true;

        if (PvpInfo == null || PvpInfo.battles == null)
            return;

        // counter drives the badge and battlesCounter drives the button. For example, battles of
        // overdue, defeat and untaken win (not yet recorded) give a badge of 1, with the button
        // shown in Idle.
        int counter = 0;
        int battlesCounter = 0;
        for (int i = 0; i < PvpInfo.battles.Length; i++)
        {
            if (PvpInfo.battles[i].status == ServerResponsePvpInfoRaw.BattleStatus.overdue) continue;
            battlesCounter++;

            if (PvpInfo.battles[i].status == ServerResponsePvpInfoRaw.BattleStatus.defeat ||
                PvpInfo.battles[i].status == ServerResponsePvpInfoRaw.BattleStatus.overdue ||
                PvpInfo.battles[i].status == ServerResponsePvpInfoRaw.BattleStatus.canceled) continue;
            // Battles settled silently by GetSilentReward are not counted as new.
            if (Game.Storage.SaveData.LastRewardedBattleIds.ContainsKey((uint) PvpInfo.battles[i].id)) continue;
            if (PvpInfo.battles[i].taken == skipWhenTaken) continue;
            counter++;
        }

        _battlesLogCount.text = counter.ToString("0");
        _battlesLogButton.SetActive(battlesCounter > 0 && PvpState == State.Idle);
        _battlesLogCount.transform.parent.gameObject.SetActive(counter > 0);
    }
    /// <summary>
    /// Holds the HQ damage of the current in-progress defense, or 0 when the player is idle and no
    /// defense is running.
    /// </summary>
    public int LastSelfHqDamage { get; set; }

    #region Server requests
    public void UpdatePvpInfo(bool fromStart = false, bool updateList = false)
    {
        // Skipped during an attack so that a response cannot reset the clicker's HQ or layout
        // mid-battle.
        if (PvpState == State.Attacking) return;

        ServerApi.PvpGetInfo(raw =>
        {
            if (raw != null && raw.success)
            {
                PvpInfo = raw.data;
                UpdateLogsCount();
                _defenseTimer.Hide();

                var hasDef = false;
                var battlesInProcess = 0;
                // A far-future sentinel, so the first running attack's DefendUntil always replaces
                // it.
                var minAttackDate = new DateTime(2100, 1, 1);
                for (var i = 0; i < PvpInfo.battles.Length; i++)
                {
                    var battle = PvpInfo.battles[i];
                    if (battle.type == ServerResponsePvpInfoRaw.BattleType.attack && battle.status ==
                        ServerResponsePvpInfoRaw.BattleStatus.in_progress)
                    {
                        battlesInProcess++;
                        if (battle.DefendUntil < minAttackDate)
                            minAttackDate = battle.DefendUntil;
                    }

                    if (battle.type != ServerResponsePvpInfoRaw.BattleType.defense || battle.status !=
                        ServerResponsePvpInfoRaw.BattleStatus.in_progress)
                        continue;
                    _defenseTimer.Show(battle.DefendUntil);
                    _clicker.SetHQ(battle.tap_attack);
                    LastSelfHqDamage = battle.tap_attack;
                    hasDef = true;
                    PvpDefendBattle = battle;
                    // Only the first in-progress defense drives the defense timer, HQ stage and
                    // PvpDefendBattle.
                    break;
                }

                // The HQ is reset only on the player's own idle map; in Visit or SelectTarget a
                // remote city is shown.
                if (!hasDef && PvpState == State.Idle)
                {
                    _clicker.SetHQ(PvpClicker.HqStages.HQ100);
                    LastSelfHqDamage = 0;
                }

                _shieldTimer.Show(PvpInfo.ShieldUntil);
                _infoUpdateInterval = PvpInfo.info_interval;

                // At the attack limit, the cooldown runs until the earliest running attack ends.
                // For example, with a limit of 2 and attacks ending in 4 and 9 minutes, the button
                // unlocks in 4 minutes.
                if (battlesInProcess >= PvpInfo.max_attacks + TechCardManager.PvpAttacksBonus)
                    Game.Storage.SaveData.AttackCooldownEndAt = minAttackDate;
                else
                    Game.Storage.SaveData.AttackCooldownEndAt = new DateTime();
                UpdateCooldown();

                if (fromStart) _cloudController.ShowMap();
                if (updateList) _attacksAndDefeatsView.Redraw();

                // Popups are queued first, then silent settlement runs, then boosts and league
                // results update. They all read the PvpInfo just stored.
                PvpUiNotificationManager.Instance.ShowBattlePopups();
                GetSilentReward();

                _boostManager.Fill();

                ShowLeagueResultsIfNeeded();
            }
            else
            {
                if (raw != null)
                {
                    Logger.Info("<color=yellow>[Server][PvP] Rivals not recieved! ({0})</color>", raw.errors.AgregateErrors());
                }
                else
                {
                    Logger.Info("<color=yellow>[Server][PvP] Rivals not recieved! (No connection!)</color>");
                }

                // Only the start-time request shows an error dialog; failed periodic polls are
                // just logged.
                if(fromStart)
                    _messageBox.Init("Map/ConnectionError/Title", "Map/ConnectionError/Info", "Map/ConnectionError/Retry", "Map/ConnectionError/BackToGame", null, fromStart ? StartErrorOnClose : (Action<int>) null);
            }
        });
    }

    /// <summary>
    /// Button 1 retries: every coroutine, including the polling loop, is stopped and restarted, so
    /// only one polling loop stays alive. Any other button leaves the scene.
    /// </summary>
    private void StartErrorOnClose(int btn)
    {
        if (btn == 1)
        {
            StopAllCoroutines();
            StartCoroutine(UpdateInfo());
            StartCoroutine(Start());
        }
        else
        {
            GoToGame();
        }
    }

    [UsedImplicitly]
    public void GoToGame()
    {
        // Clearing the handed-in rival makes the next entry to this scene open in Idle.
        OtherProfile = null;
        OtherRival = null;
        StartCoroutine(GoToGameRoutine());
    }

    private IEnumerator GoToGameRoutine()
    {
        _cloudController.HideMap(false);
        yield return new WaitForSeconds(1f);
        // Loads the scene at build index 1, then frees assets and memory left from this scene.
        SceneManager.LoadScene(1);
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    public void CenterCity()
    {
        // A normalised position of 0.5 on both axes puts the scroll view at the middle of the map.
        _mapScrollRect.normalizedPosition = Vector2.one * .5f;
        _mapZoom.Reset();
    }

    [UsedImplicitly]
    public void Attack()
    {
        // Gates are checked in order, and the first one that fails shows its message and stops.
        // They are: no game restart yet, council info missing or in voting, a PvP or full ban, and
        // running attacks at the limit.
        if (Game.Storage.SaveData.Statistics.GameRestartCount == 0)
        {
            InvestorMessageBoxView.SetBonusLevel(1);
            global::MessageBox.Show(global::MessageBox.ViewType.Investor, "Map/NeedRessurection/Title", "Map/NeedRessurection/Info", null, null, "Map/Generic/Ok", null);
            return;
        }

        if (ConcilRating.ConcilInfo == null || ConcilRating.ConcilInfo.state == ServerResponseConcilInfoRawData.State.voting)
        {
            _messageBox.Init("Map/VotingDay/Title", "Map/VotingDay/Info", null, null, "Map/Generic/Ok", null);
            return;
        }

        if (Game.Storage.SaveData.BanType == ServerResponse.BanType.ban_pvp|| Game.Storage.SaveData.BanType == ServerResponse.BanType.ban_full)
        {
            global::MessageBox.Show(global::MessageBox.ViewType.Boss, "Msg/Cheating/Title", "Msg/Cheating/InfoPvp", null, null, "Msg/Cheating/Close", null);
            return;
        }

        int counter = 0;
        for (int i = 0; i < PvpInfo.battles.Length; i++)
        {
            var battle = PvpInfo.battles[i];
            if (battle.type != ServerResponsePvpInfoRaw.BattleType.attack || battle.status != ServerResponsePvpInfoRaw.BattleStatus.in_progress)
                continue;
            counter++;
        }

        if (counter >= PvpInfo.max_attacks + TechCardManager.PvpAttacksBonus)
            _messageBox.Init("Map/AlreadyAttack/Title", "Map/AlreadyAttack/Info", null, null, "Map/AlreadyAttack/OK", null);
        else
            StartCoroutine(AttackRoutine());
    }

    /// <summary>
    /// Covers the map, waits, re-centres it and asks for rivals; RivalsRecieved takes over from
    /// there.
    /// </summary>
    private IEnumerator AttackRoutine()
    {
        _cloudController.HideMap(false);
        _attackButton.SetActive(false);
        _leagueButton.SetActive(false);
        yield return new WaitForSeconds(1f);
        CenterCity();
        ServerApi.PvpGetRivals(RivalsRecieved);
    }

    /// <summary>
    /// A null response offers retry or back to game. Errors or an empty list return to Idle and
    /// refresh info after OK. Otherwise the list is stored and the first rival is shown.
    /// </summary>
    private void RivalsRecieved(ServerResponsePvpRivalsRaw response)
    {
        if (response == null)
        {
            PvpState = State.Idle;
            _cloudController.ShowMap();
            Logger.Info("<color=yellow>[Server][PvP] Rivals not recieved!</color>");
            _messageBox.Init("Map/ConnectionError/Title", "Map/ConnectionError/Info", "Map/ConnectionError/Retry",
                "Map/ConnectionError/BackToGame", null, GetRivalsErrorOnClose);
        }
        else if (response.errors != null || response.data.rivals.Length == 0)
        {
            PvpState = State.Idle;
            _cloudController.ShowMap();
            if (response.errors == null)
                Logger.Info("<color=yellow>[Server][PvP] Rivals not recieved! Empty list</color>");
            else
                Logger.Info("<color=yellow>[Server][PvP] Rivals not recieved! ({0})</color>", response.errors.AgregateErrors());
            _messageBox.Init("Map/ConnectionError/Title", "Map/ErrorAttack/Info", null, null, "Map/Generic/Ok",
                _ => UpdatePvpInfo());
        }
        else
        {
            PvpState = State.SelectTarget;
            Rivals = response;
            _selectedRival = 0;
            ShowRival();
        }
    }

    /// <summary>
    /// Button 1 restarts polling and asks for rivals again; any other button leaves the scene.
    /// </summary>
    private void GetRivalsErrorOnClose(int btn)
    {
        if (btn == 1)
        {
            StopAllCoroutines();
            StartCoroutine(UpdateInfo());
            ServerApi.PvpGetRivals(RivalsRecieved);
        }
        else
        {
            GoToGame();
        }
    }

    private void ShowRival()
    {
        _switchingRival = true;
        // Wraps in both directions. For example, with 4 rivals, index -1 becomes 3 and index 4
        // becomes 0.
        if (_selectedRival < 0) _selectedRival = Rivals.data.rivals.Length - 1;
        if (_selectedRival >= Rivals.data.rivals.Length) _selectedRival = 0;
        var rival = Rivals.data.rivals[_selectedRival];
        StartCoroutine(ShowRivalRoutine(rival));
    }

    private IEnumerator ShowRivalRoutineVisit(ServerResponsePvpRivalsRaw.Rival rival)
    {
        _attackButton.SetActive(false);
        _leagueButton.SetActive(false);
        // On a re-run, Start has already covered the map and waited, so this step is skipped.
        if (!_secondStartLaunch)
        {
            _cloudController.HideMap(false);
            yield return new WaitForSeconds(1f);
        }
        CenterCity();
        _secondStartLaunch = false;
        _switchingRival = true;

        StartCoroutine(ShowRivalRoutine(rival));
    }

    /// <summary>
    /// Covers the map, waits, swaps in the rival's city and header, then reveals the map and waits
    /// again before allowing rival switching. An active shield always locks the attack button.
    /// Otherwise the button is unlocked during the attack tutorial or when the player has enough
    /// crystals. In revenge mode it stays locked and the attack starts by itself at the end.
    /// </summary>
    private IEnumerator ShowRivalRoutine(ServerResponsePvpRivalsRaw.Rival rival, bool revange = false)
    {
        _cloudController.HideMap(false);
        yield return new WaitForSeconds(1);
        _pvpCity.SetToRemote(rival);
        _tsAvatar.sprite = rival.gender == ServerResponsePvpRivalsRaw.Gender.m ? _tsAvaMan : _tsAvaWoman;
        _tsNick.text = rival.name;
        _tsPower.text = ((uint) rival.power).MoneyFormat();
        _tsPrice.text = AttackCost.ToString();
        _tsFlag.sprite = Resources.Load<Sprite>("FlagsISO/" + rival.country);
        if (revange)
            _tsAttackSelectedButton.interactable = false;
        else
            _tsAttackSelectedButton.interactable = PvpTutorialManager.IsAttackTutorialStep || Game.Storage.Crystals >= AttackCost;
        var left = rival.ShieldUntil - CoreExtensions.UnbiasedNowServer;
        if (left.TotalSeconds > 0)
        {
            _tsAttackSelectedButton.interactable = false;
            _tsAttackSelectedButtonLabel.enabled = false;
            _tsAttackSelectedButtonShield.SetActive(true);
            _tsAttackSelectedButtonCost.SetActive(false);
        }
        else
        {
            _tsAttackSelectedButtonLabel.enabled = true;
            _tsAttackSelectedButtonShield.SetActive(false);
            _tsAttackSelectedButtonCost.SetActive(true);
        }
        _cloudController.ShowMap();
        yield return new WaitForSeconds(1f);
        _switchingRival = false;

        if (revange)
        {
            // A revenge attack targets the rival's Hash when one is present, otherwise its numeric
            // id.
            if (!string.IsNullOrEmpty(rival.Hash))
                AttackSelectedPlayer(rival.Hash);
            else
                AttackSelectedPlayer(rival.id.ToString());
        }
    }

    [UsedImplicitly]
    public void NextRival()
    {
        // Ignored while a rival swap is still running.
        if (_switchingRival) return;
        ++_selectedRival;
        ShowRival();
    }

    [UsedImplicitly]
    public void PrevRival()
    {
        if (_switchingRival) return;
        --_selectedRival;
        ShowRival();
    }

    [UsedImplicitly]
    public void CancelAttack()
    {
        StartCoroutine(CancelAttackRoutine());
    }

    private IEnumerator CancelAttackRoutine()
    {
        // Clearing the handed-in rival stops a later Start from reopening Visit.
        OtherProfile = null;
        OtherRival = null;
        _cloudController.HideMap(false);
        yield return new WaitForSeconds(1f);
        PvpState = State.Idle;
        _pvpCity.SetToLocal();
        _cloudController.ShowMap();
    }

    [UsedImplicitly]
    public void AttackSelectedPlayer()
    {
        // The first tap only arms the confirmation; a second tap within 5 seconds goes on.
        // FirstClicked is reset before the ban check, so a banned player must tap twice again.
        if (!FirstClicked)
        {
            FirstClicked = true;
            return;
        }
        FirstClicked = false;

        if (Game.Storage.SaveData.BanType == ServerResponse.BanType.ban_pvp || Game.Storage.SaveData.BanType == ServerResponse.BanType.ban_full)
        {
            global::MessageBox.Show(global::MessageBox.ViewType.Boss, "Msg/Cheating/Title", "Msg/Cheating/InfoPvp", null, null, "Msg/Cheating/Close", null);
            return;
        }

        // With no handed-in rival, the target comes from the fetched list at _selectedRival.
        // Otherwise OtherRival is attacked, using its Hash when present.
        if (OtherProfile == null && OtherRival == null)
        {
            var rival = Rivals.data.rivals[_selectedRival];
            AttackSelectedPlayer(rival.id.ToString());
            PvpEmoji.Gender = rival.gender;
        }
        else
        {
            var rival = OtherRival;

            if (string.IsNullOrEmpty(rival.Hash))
            {
                AttackSelectedPlayer(rival.id.ToString());
                PvpEmoji.Gender = rival.gender;
            }
            else
            {
                AttackSelectedPlayer(rival.Hash);
                PvpEmoji.Gender = rival.gender;
            }
        }
    }

    /// <summary>
    /// The revenge entry point: it shows the rival first, and ShowRivalRoutine's revenge branch
    /// then calls the string overload.
    /// </summary>
    public void AttackSelectedPlayer(ServerResponsePvpRivalsRaw.Rival rival)
    {
        PvpEmoji.Gender = rival.gender;
        StartCoroutine(ShowRivalRoutine(rival, true));
    }

    /// <summary>
    /// Input is blocked while the zoom resets and the scroll view tweens to the centre.
    /// SetSpeedBased makes 0.8 a speed rather than a duration. Once the tween completes, input
    /// returns, a wait panel opens and the attack request is sent.
    /// </summary>
    public void AttackSelectedPlayer(string opponentId)
    {
        IsTournament = false;
        _eventSystem.enabled = false;
        _mapZoom.ResetAnimated();
        DOTween.To(() => _mapScrollRect.normalizedPosition, v => _mapScrollRect.normalizedPosition = v, Vector2.one*.5f, .8f).SetSpeedBased().OnComplete(() =>
        {
            _syncPositions.enabled = false;
            _eventSystem.enabled = true;
            PanelManager.WaitPanel(true);
            ServerApi.PvpAttack(opponentId, BattleBeginCallback);
        });
    }

    private void BattleBeginCallback(ServerResponsePvpAttackRaw response)
    {
        // The tournament path covered the map before its request, so here it is revealed first.
        if (IsTournament)
        {
            _cloudController.ShowMap();
        }

        PanelManager.WaitPanel(false);
        // On failure the handed-in rival is cleared, the state returns to Idle with the local
        // city, and info is refreshed after OK.
        if (response == null || response.errors != null)
        {
            OtherProfile = null;
            OtherRival = null;
            PvpState = State.Idle;
            _pvpCity.SetToLocal();
            _cloudController.ShowMap();
            Logger.Info("<color=yellow>[Server][PvP] Can not attack! ({0})</color>",
                response != null ? response.errors.AgregateErrors() : "Response is NULL");
            _messageBox.Init("Map/ConnectionError/Title", "Map/ErrorAttack/Info", null, null, "Map/Generic/Ok",
                _ => UpdatePvpInfo());
        }
        else
        {
            // The attack price is charged only after the server accepts the attack. Tutorial
            // attacks and tournament battles are free.
            if (!PvpTutorialManager.IsTutorAttackClickedNow && !IsTournament)
                Game.Storage.Crystals -= (uint)AttackCost;
            EventManager.OnCrystalsChanged();

            CurBattleAttack = response.data;
            PvpState = State.Attacking;
            _response = response;
            Game.Storage.Save(false);
        }
    }

    /// <summary>
    /// The map is covered and the tween starts after a 1-second delay, so the city swap happens
    /// while hidden. IsTournament is set before the request, so BattleBeginCallback sees it. The
    /// rival built for the city carries only country, power and name. A gender value of 0 selects
    /// the male avatar.
    /// </summary>
    public void TournamentAttackPlayer(ServerResponseTournamentInfoRaw.Player player)
    {
        if (Game.Storage.SaveData.BanType == ServerResponse.BanType.ban_pvp || Game.Storage.SaveData.BanType == ServerResponse.BanType.ban_full)
        {
            global::MessageBox.Show(global::MessageBox.ViewType.Boss, "Msg/Cheating/Title", "Msg/Cheating/InfoPvp", null, null, "Msg/Cheating/Close", null);
            return;
        }

        PanelManager.CloseAll();
        PvpEmoji.Gender = (ServerResponsePvpRivalsRaw.Gender) player.gender;
        _eventSystem.enabled = false;
        _mapZoom.ResetAnimated();
        _cloudController.HideMap(false);
        DOTween.To(() => _mapScrollRect.normalizedPosition, v => _mapScrollRect.normalizedPosition = v, Vector2.one * .5f, .8f).SetSpeedBased().SetDelay(1f).OnComplete(() =>
        {
            _syncPositions.enabled = false;
            _eventSystem.enabled = true;
            IsTournament = true;
            TournamentBattleResults.Player = player;
            ServerApi.TournamentAttack(player.hash, BattleBeginCallback);

            var rival = new ServerResponsePvpRivalsRaw.Rival
            {
                country = player.country,
                power = player.power,
                name = player.name,
            };
            _pvpCity.SetToRemote(rival);
            _tsAvatar.sprite = (int) player.gender == 0 ? _tsAvaMan : _tsAvaWoman;
            _tsNick.text = player.name;
            _tsPower.text = ((uint) (player.power)).MoneyFormat();
            _tsPrice.text = AttackCost.ToString();
            _tsFlag.sprite = Resources.Load<Sprite>("FlagsISO/" + player.country);
        });
    }

    /// <summary>
    /// Sends the id of the defense found by the last info response. On success the state becomes
    /// Defending first, then the clicker is set up with both the battle and the reply.
    /// </summary>
    [UsedImplicitly]
    public void Defense()
    {
        ServerApi.PvpDefense(PvpDefendBattle.id, def =>
        {
            if (def == null || !def.success || def.data == null)
            {
                _messageBox.Init("Map/ConnectionError/Title", "Map/ErrorDefense/Info", null, null, "Map/Generic/Ok",
                    DefenseErrorOnClose);
                return;
            }

            PvpState = State.Defending;
            _clicker.Init(PvpDefendBattle, def);
        });
    }

    /// <summary>
    /// Info is always refreshed after a defense error; button 1 also retries the defense.
    /// </summary>
    private void DefenseErrorOnClose(int btn)
    {
        UpdatePvpInfo();
        if (btn == 1)
            Defense();
    }
    #endregion

    /// <summary>
    /// Applies one finished battle to local storage. An attack win adds power and counts an
    /// achievement, a defense win adds crystals, and a defense defeat removes power, clamped at
    /// zero. A canceled attack refunds the current AttackCost in crystals, and a canceled defense
    /// adds power. An attack defeat changes nothing. Every branch that changes storage saves it.
    /// </summary>
    public static void PerformRevenue(ServerResponsePvpInfoRaw.Battle battle, Vector3 from, bool silent = false)
    {
        var what = AnimateCrystalls.Type.Crystalls;
        var earned = 0;

        if (battle.status == ServerResponsePvpInfoRaw.BattleStatus.win)
        {
            if (battle.type == ServerResponsePvpInfoRaw.BattleType.attack)
            {
                what = AnimateCrystalls.Type.Power;
                earned = battle.power;
                Game.Storage.SaveData.Statistics.AchievementAttacksCount++;
                AchievementsManager.Instance.CheckAvailability();
                Game.Storage.SaveData.Power += (uint)battle.power;
                Game.Storage.Save(false);
            }
            else if (battle.type == ServerResponsePvpInfoRaw.BattleType.defense)
            {
                what = AnimateCrystalls.Type.Crystalls;
                earned = battle.crystals;
                Game.Storage.Crystals += (uint) battle.crystals;
                Game.Storage.Save(false);
            }
        }
        else if (battle.status == ServerResponsePvpInfoRaw.BattleStatus.defeat)
        {
            if (battle.type == ServerResponsePvpInfoRaw.BattleType.defense)
            {
                if (Game.Storage.SaveData.Power >= battle.power)
                    Game.Storage.SaveData.Power -= (uint)battle.power;
                else
                    Game.Storage.SaveData.Power = 0;
                Game.Storage.Save(false);
            }
        }
        else if (battle.status == ServerResponsePvpInfoRaw.BattleStatus.canceled)
        {
            if (battle.type == ServerResponsePvpInfoRaw.BattleType.attack)
            {
                what = AnimateCrystalls.Type.Crystalls;
                // Read through Instance because this method is static. The refund is the current
                // server price, not necessarily the one paid.
                earned = Instance.AttackCost;
                Game.Storage.Crystals += (uint)Instance.AttackCost;
                Game.Storage.Save(false);
            }
            else if (battle.type == ServerResponsePvpInfoRaw.BattleType.defense)
            {
                what = AnimateCrystalls.Type.Power;
                earned = battle.power;
                Game.Storage.SaveData.Power += (uint)battle.power;
                Game.Storage.Save(false);
            }
        }

        // Defeats and silent calls do not animate. Statuses outside the branches animate with
        // earned at 0.
        if (!silent && battle.status != ServerResponsePvpInfoRaw.BattleStatus.defeat)
        {
            ReferencesHolder.Instance.Crystalls.Animate(earned, from, what, null);
        }
        EventManager.OnCrystalsChanged();
    }

    public void ShowResults(List<ServerResponsePvpInfoRaw.Battle> battles)
    {
        OtherProfile = null;
        OtherRival = null;
        EventManager.OnCrystalsChanged();

        if (battles.Count == 1 && battles[0].type == ServerResponsePvpInfoRaw.BattleType.attack)
        {
            _pvpCity.SetToLocal();
        }

        if (battles.Count == 1 && battles[0].type == ServerResponsePvpInfoRaw.BattleType.defense && battles[0].status == ServerResponsePvpInfoRaw.BattleStatus.win)
        {
            _defenseTimer.Hide();
        }

        // Whether a canceled battle is present is recorded before filtering, because the next step
        // removes canceled battles.
        bool specBatlle = battles.Exists(battle => battle.status == ServerResponsePvpInfoRaw.BattleStatus.canceled);

        // The caller's list is filtered in place. In-progress, canceled and overdue battles are
        // dropped, then those already shown, then those already settled silently.
        battles.RemoveAll(b => b.status == ServerResponsePvpInfoRaw.BattleStatus.in_progress ||
                               b.status == ServerResponsePvpInfoRaw.BattleStatus.canceled ||
                               b.status == ServerResponsePvpInfoRaw.BattleStatus.overdue);

        battles.RemoveAll(b => Game.Storage.SaveData.LastShownBattleIds.Contains((uint) b.id));

        battles.RemoveAll(b => Game.Storage.SaveData.LastRewardedBattleIds.ContainsKey((uint) b.id));

        // With a canceled battle present, the cheating message comes first and the remaining
        // results open only after it closes. The closure sees the already filtered list.
        if (specBatlle)
            _messageBox.Init("Msg/Cheating/Title", "Msg/Cheating/Info", null, null, "Msg/Cheating/Close",
                a =>
                {
                    if (battles.Count > 0) _pvpResults.Init(battles);
                });
        else if (battles.Count > 0)
            _pvpResults.Init(battles);

        // The state returns to Idle and info is refreshed whatever was shown.
        PvpState = State.Idle;
        UpdatePvpInfo();
    }

    private void OnApplicationPause(bool isPausedNow)
    {
        print("OnApplicationPause");
        CoreExtensions.Pause(isPausedNow);
        IronSource.Agent.onApplicationPause(isPausedNow);
        // Resuming triggers a fresh info request, so battles that ended while the app was in the
        // background appear at once.
        if (isPausedNow)
        {
            AppMetrica.Instance.OnPauseApplication();
        }
        else
        {
            AppMetrica.Instance.OnResumeApplication();
            UpdatePvpInfo();
        }

        if (isPausedNow)
        {
            // On pause, the player's progress is sent to the server.
            ServerApi.Progress(false, null, false, -1);
        }
    }

    private void Update()
    {
        // Checked every frame; an unarmed timer of 0 keeps FirstClicked false.
        if (_firstClickedTimer < Time.realtimeSinceStartup)
        {
            FirstClicked = false;
        }

        // Throttles UpdateCooldown to about once per second of scaled time. _timerSec starts at 0,
        // so the first frame runs it at once.
        if (_timerSec > 0)
        {
            _timerSec -= Time.deltaTime;
        }
        else
        {
            UpdateCooldown();
            _timerSec = 1f;
        }
    }

    private static void OnStateChanged(State state)
    {
        // Copying the delegate first means a handler removed between the null check and the call
        // cannot cause a null call.
        var handler = StateChanged;
        if (handler != null) handler(state);
    }

    public enum State
    {
        /// <summary>
        /// As the first member, Attacking is the default value of an uninitialised State field.
        /// </summary>
        Attacking,
        Defending,
        Idle,
        SelectTarget,
        Visit
    }

    public enum LeagueResult
    {
        NotChanged,
        Passed,
        Eliminated
    }

    private float _timerSec;

    /// <summary>
    /// Compares the server's current league with the one saved last time, then saves the current
    /// one. A result therefore shows once, and Passed opens the chest reward after OK.
    /// </summary>
    private void ShowLeagueResultsIfNeeded()
    {
        if (PvpInfo == null) return;
        var result = CheckLeagueResult(PvpInfo.tournament);
        switch (result)
        {
            case LeagueResult.Passed:
                MessageBox.Init("Map/LeagueResult/Title", "Map/LeagueResult/WinInfo", null, null, "Msg/Secretary/Report/OK",
                    _ => ExecuteChestAnimation());
                break;
            case LeagueResult.Eliminated:
                MessageBox.Init("Map/LeagueResult/Title", "Map/LeagueResult/LooseInfo", null, null, "Msg/Secretary/Report/OK", null);
                break;
        }
        Game.Storage.SaveData.LastLeagueId = PvpInfo.tournament.id;
        Game.Storage.SaveData.LastLeagueLevel = PvpInfo.tournament.level;
        Game.Storage.Save(false);
    }

    private void ExecuteChestAnimation()
    {
        var boostData = new StringBuilder(50);
        for (int i = 0; i < BoostManager.Boosts.Length; i++)
        {
            boostData.Append(BoostManager.Boosts[i].Boost);
            boostData.Append(BoostManager.Boosts[i].BoostPower);
            if (i < BoostManager.Boosts.Length - 1)
            {
                boostData.Append(',');
            }
        }

        // Counts repeated reward keys. For example, ["a1", "a1", "b2"] becomes {a1: 2, b2: 1}.
        var reward = new Dictionary<string, int>();
        foreach (var boostKey in PvpInfo.tournament.prev_reward)
        {
            if (reward.ContainsKey(boostKey))
            {
                reward[boostKey]++;
            } else
            {
                reward.Add(boostKey, 1);
            }
        }

        var chestRewardBoosters = new ChestController.ChestBoosterData[reward.Count];

        int j = 0;
        foreach (var pair in reward)
        {
            chestRewardBoosters[j] = new ChestController.ChestBoosterData
            {
                BoostItem = BoostManager.GetBoost(pair.Key.Substring(0, 1)),
                Count = pair.Value
            };
            j++;
        }

        // Two random active simple cards are shown in the chest, and then each one's level is
        // raised by one.
        var cards = TechCardManager.TechCards.GetRandomCards(2, CardsExtensions.AllActiveSimpleCards);

        ChestController.Instance.ShowLeague(cards, chestRewardBoosters);
        
        for (var i = 0; i < cards.Length; i++)
        {
            ReferencesHolder.Instance.TechCardManager[cards[i].ID].Level++;
        }
        SoundManager.PlayAward();

        EventManager.OnMoneyChanged();
    }

    /// <summary>
    /// Reports NotChanged when no league is stored (id or level is 0) or when the id has not
    /// changed. Otherwise a higher level counts as Passed. For example, stored id 7 at level 2
    /// against new id 8 at level 3 gives Passed, and at level 2 or 1 gives Eliminated.
    /// </summary>
    public static LeagueResult CheckLeagueResult(ServerResponseTournamentInfoRaw.Data tournament)
    {
        var lastLeagueId = Game.Storage.SaveData.LastLeagueId;
        var lastLevel = Game.Storage.SaveData.LastLeagueLevel;

        if (lastLeagueId == 0 || lastLevel == 0)
            return LeagueResult.NotChanged;

        if (tournament.id == lastLeagueId)
            return LeagueResult.NotChanged;

        return tournament.level > lastLevel ? LeagueResult.Passed : LeagueResult.Eliminated;
    }
}
