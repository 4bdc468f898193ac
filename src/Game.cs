#define USE_LOGS
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using ArabicSupport;
using BigNumber;
using Da;
using DitzeGames.Effects;
using EZ_Pooling;
using I2.Loc;
using JetBrains.Annotations;
using Security;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;


public class Game : MonoBehaviour
{
    #region Static fields and properies

    public static int BundleChanceMultiplier = 1;
    private const float LogicPeriod = 0.25f;

    private static Game _instance;

    public static readonly List<string> Lngs = new List<string> { "ru", "en", "zh" };

    public static readonly string[] LngsFlags = { "RU", "GB", "CN" };

    public static bool RpcCostCacheIsCalculating = false;


    public static Game Instance
    {
        get
        {
            if (SceneManager.GetActiveScene().name == "Map")
            {
                return null;
            }

            if (_instance == null)
                _instance = FindObjectOfType<Game>();
            return _instance;
        }
    }

    public float PixelsPerUnit { get { return _canvas.referencePixelsPerUnit; } }

    public float CanvasHeight { get { return _canvasTransform.sizeDelta.y; } }

    public float CanvasWidth { get { return _canvasTransform.sizeDelta.x; } }

    public float CanvasScaleX { get { return _canvasTransform.localScale.x; } }

    public DisableTimer LawVotingPopup { get { return _resources.LawVotingPopup; } }

    public Text LawVotingPopupText { get { return _resources.LawVotingPopupText; } }

    public GameObject BuildingLock { get { return _resources.BuildingLock; } }

    public GameObject OffersButton { get { return _offersButton; } }

    public GameObject MoonButtonNotif { get { return _moonButtonNotif; } }

    public GameObject PvpButtonNotif { get { return _pvpButtonNotif; } }

    public GameObject MoonButton { get { return _moonButton; } }

    public GameObject PvpButton { get { return _pvpButton; } }

    #endregion



    #region Component references

    public ImmersiveView ImmersiveView { get; private set; }
    public BuyTutor BuyTutor { get; private set; }
    public ConcilRating ConcilRating { get; private set; }
    public AnimateCrystalls AnimateCrystalls { get; private set; }
    public EarlyCollectView EarlyCollectView { get; private set; }
    public ProgressAlert ProgressAlert { get; private set; }
    public TechCardManager TechCardManager { get; private set; }
    public SuperAbility[] SuperAbilities { get; private set; }
    public AchievementsView AchievementsView { get; private set; }
    public StatsView StatsView { get; private set; }

    public PlayerUpgradesView PlayerUpgradesView { get { return _playerUpgradesView; } }

    public Investor Investor { get; private set; }

    public BuildingUpgradeView BuildingUpgradeView { get; private set; }

    public Boss Boss { get; private set; }

    public Fireman Fireman { get; private set; }

    public static Storage Storage { get { return StorageHolder.Storage; } }

    public PlayerInfo PlayerInfo { get; private set; }

    public BuildingView BuildingView { get; private set; }

    public OffersView OffersView { get; private set; }

    public OffersRevenueView OffersRevenueView { get; private set; }
    public TasksManager TasksManager { get; private set; }

    public BuildingInfo[] BuildingInfos { get; private set; }

    #endregion



    #region Serialized fields

    [SerializeField] private PlayerUpgradesView _playerUpgradesView;
    [SerializeField] private RectTransform _tapMoneyRect;
    [SerializeField] private Resources _resources;
    [SerializeField] private RectTransform _buildingSelector;
    [SerializeField] private Canvas _canvas = null;
    [SerializeField] private RectTransform _canvasTransform = null;
    [SerializeField] RectTransform _offersShopContent = null;
    [SerializeField] private ShopItem _offersShopTemplate = null;
    [SerializeField] private BottonPanelSeparator _shopSeparator = null;
    [SerializeField] private Image _flag = null;
    [SerializeField] private Panel _rate = null;

    [SerializeField] private GameObject _offersButton = null;
    [SerializeField] private GameObject _pvpButton = null;
    [SerializeField] private GameObject _pvpButtonNotif = null;
    [SerializeField] private GameObject _moonButton = null;
    [SerializeField] private GameObject _moonButtonNotif = null;

    [SerializeField] private InputField _nicknameStep0 = null;
    #endregion



    #region Logic related fields and properties

    public RectTransform OffersShopContent { get { return _offersShopContent; } }

    public BottonPanelSeparator ShopSeparator { get { return _shopSeparator; } }

    public EventSystem EventSystem { get { return _eventSystem; } }

    public ShopItem OffersShopTemplate { get { return _offersShopTemplate; } }

    float _timer = LogicPeriod;
    int _rateTimer = 240;

    private int _currentBuildingIndex;
    private bool _firemanRoutineRunning;
    private bool _passiveRevenueRoutineRunning;
    private readonly FastBigNumber _firstFireCapital = new FastBigNumber(50000000L);
    private readonly FastBigNumber _secondFireCapital = new FastBigNumber(1000000000L);

    public int CurrentBuildingIndex
    {
        get { return _currentBuildingIndex; }
        set
        {
            if (Boss.Active)
                return;
            if (MessageBox.AnyMessageActive)
                return;
            if (_currentBuildingIndex == value)
                return;
            int oldIdx = _currentBuildingIndex;
            _currentBuildingIndex = value;
            BuildingView.SelectNewBuilding(oldIdx);
        }
    }


    public static bool Initializing { get; private set; }
    #endregion



    #region Methods




    #region Navigation

    [UsedImplicitly]
    public void GoToMap()
    {
        if (Boss.Active)
        {
            return;
        }
        if (Storage.SaveData.BanType == ServerResponse.BanType.ban_full)
        {
            MessageBox.Show(
                MessageBox.ViewType.Boss,
                "Msg/Cheating/Title",
                "Msg/Cheating/InfoPvp",
                null, null,
                "Msg/Cheating/Close");
            return;
        }
        
        StartCoroutine(SwitchToMap());
    }

    private IEnumerator SwitchToMap()
    {
        PanelManager.WaitPanel(true);
        yield return new WaitForSeconds(LogicPeriod);
        PrepareSceneChange();
        SceneManager.LoadScene((int)Da.Scenes.Map, LoadSceneMode.Single);
    }

    [UsedImplicitly]
    public void GoToMoon()
    {
        if (ServerApi.MoonInfo == null)
            return;
        if (Boss.Active)
        {
            return;
        }
        if (Storage.SaveData.BanType == ServerResponse.BanType.ban_full)
        {
            MessageBox.Show(
                MessageBox.ViewType.Boss,
                "Msg/Cheating/Title",
                "Msg/Cheating/InfoMoon",
                null, null,
                "Msg/Cheating/Close");
            return;
        }

        if (ServerApi.MoonInfo.@base == null)
        {
            if (Storage.SaveData.Statistics.GameRestartCount < ServerApi.MoonInfo.settings.min_level ||
                Storage.Crystals < ServerApi.MoonInfo.settings.lamps)
            {
                InvestorMessageBoxView.SetBonusLevelAndCrystals(ServerApi.MoonInfo.settings.min_level, ServerApi.MoonInfo.settings.lamps);
                MessageBox.Show(
                    MessageBox.ViewType.Investor,
                    "Msg/MoonNeedLevel/Title",
                    "Msg/MoonNeedLevel/Info",
                    null, null,
                    "Map/Generic/Ok",
                    btn =>
                {
                    if (ServerApi.MoonInfo.settings.lamps > Storage.Crystals)
                    {
                        BuyTutor.ShowMissing(null, BuyTutor.Currency.Crystalls, null, (uint)ServerApi.MoonInfo.settings.lamps - Storage.Crystals);
                    }
                });
                return;
            }
        }
        if (ServerApi.MoonInfo.@base == null)
        {
            InvestorMessageBoxView.SetBonusTechPoints(ServerApi.MoonInfo.settings.lamps);
            MessageBox.Show(
                MessageBox.ViewType.Investor,
                "Msg/MoonNeedLevel/Title",
                "Msg/MoonPreLauch/Info",
                "Msg/MoonPreLauch/Start", "Msg/MoonPreLauch/Cancel",
                null,
                btn =>
                {
                    if (btn != 1) return;
                    StartCoroutine(CreateMoonBase());
                });
            return;
        }

        StartCoroutine(SwitchToMoonbase());
    }

    private IEnumerator SwitchToMoonbase()
    {
        PanelManager.WaitPanel(true);
        MoonBaseManager.JustCreated = false;
        yield return new WaitForSeconds(LogicPeriod);
        PrepareSceneChange();
        SceneManager.LoadScene((int)Da.Scenes.Moon, LoadSceneMode.Single);
    }

    private IEnumerator CreateMoonBase()
    {
        PanelManager.WaitPanel(true);
        yield return new WaitForSeconds(0.5f);
        ServerApi.MoonCreate(b =>
        {
            PanelManager.WaitPanel(false);
            if (!b)
                return;
            MoonBaseManager.JustCreated = true;
            Storage.Crystals -= (uint)ServerApi.MoonInfo.settings.lamps;
            Storage.Save(true);
            PrepareSceneChange();
            SceneManager.LoadScene((int)Da.Scenes.Moon, LoadSceneMode.Single);
        });
    }

    #endregion



    private void PrepareSceneChange()
    {
        for (var i = 0; i < BuildingInfos.Length; i++)
        {
            BuildingInfos[i].Deinit();
        }
        _instance = null;
        OnApplicationPauseProxy(true, true);
    }

    public static void UpdateSoundAndMusic()
    {
        AudioListener.volume = Storage.SaveData.IsSoundMuted ? 0.0f : 1.0f;
        SoundManager.Instance.UpdateTrack();
    }

    public void ShowExplodeSmall(Vector3 pos)
    {
        _resources.CashExplosion.position = pos;
        _resources.CashExplosion.gameObject.SetActive(true);
        StopCoroutine("WaitAndHideExplosion");
        StartCoroutine("WaitAndHideExplosion");

    }

    private IEnumerator WaitAndHideExplosion()
    {
        yield return new WaitForSeconds(1f);
        _resources.CashExplosion.gameObject.SetActive(false);
    }

    public void ShowExplodeBig()
    {
        _resources.CashExplosionCollect.gameObject.SetActive(true);
        StopCoroutine("WaitAndHideExplosionBig");
        StartCoroutine("WaitAndHideExplosionBig");

    }

    private IEnumerator WaitAndHideExplosionBig()
    {
        yield return new WaitForSeconds(1f);
        _resources.CashExplosionCollect.gameObject.SetActive(false);
    }

    [UsedImplicitly]
    public void Tap(BaseEventData e)
    {
        Tap(((PointerEventData)e).position);
    }
    #region Taps & Tweens

    float _lastTap;
    float _lastTapMult;
    float _lastTapVelo;
    private EventSystem _eventSystem;
    float _tapTimer;
    int _tapFrame;

    public FastBigNumber Tap(Vector2 screenPos, bool isAutoClick = false)
    {
        if (!isAutoClick)
        {
            if (Time.frameCount > _tapFrame)
            {
                if (_tapTimer < Time.realtimeSinceStartup)
                {
                    var delay = 0.2f;
                    if (RemoteParametersOverride.Active)
                        delay = RemoteParametersOverride.Instance.TapDelay;
                    _tapTimer = Time.realtimeSinceStartup + delay;
                    _tapFrame = Time.frameCount + 2;
                }
                else
                    return 0;
            }
        }

        Vector2 locPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_tapMoneyRect, screenPos, null, out locPos);
        if (!RectTransformUtility.RectangleContainsScreenPoint(_tapMoneyRect, screenPos))
            locPos.y = Random.Range(_tapMoneyRect.rect.yMin, _tapMoneyRect.rect.yMax) * 0.75f;

        var revenue = Storage.RevenuePerClick;
        var rnd = Random.Range(0.0f, 1.0f);

        var tapMult = Mathf.Clamp(0.125f / (Time.realtimeSinceStartup - _lastTap), 0, 1f);
        _lastTap = Time.realtimeSinceStartup;
        if (tapMult > _lastTapMult)
            _lastTapMult = Mathf.Lerp(_lastTapMult, tapMult, Time.deltaTime * 8f);
        else
            _lastTapMult = Mathf.Lerp(_lastTapMult, 0f, Time.deltaTime * 3);
        tapMult = _lastTapMult;

        if (rnd <= Storage.Defaults.BundleChance * BundleChanceMultiplier * tapMult)
        {
            // рандомная бандла

            revenue = revenue.Multiply(Storage.Defaults.BundleMultiplier * TechCardManager.RevenueBundleSizeBonus);
            if (!Boss.Active && !Fireman.isActiveAndEnabled)
            {
                var buks = CreateBuks(locPos, SuperAbilities[4].InUse ? _resources.BucksGoldRain : _resources.BucksBundle, revenue.MoneyFormat(true));
                MainCharacterAnimationController.AddBucksToQueue(buks);
            }
        }
        else if (!Boss.Active && !Fireman.isActiveAndEnabled)
        {
            var buks = CreateBuks(locPos, SuperAbilities[4].InUse ? _resources.BucksGoldRain : _resources.Bucks, revenue.MoneyFormat(true));

            MainCharacterAnimationController.AddBucksToQueue(buks);
        }
        if (Boss.Active || Fireman.isActiveAndEnabled)
        {
            MainCharacterAnimationController.CleanBuks(false);
        }

        if (!Fireman.isActiveAndEnabled)
        {
            Storage.Capital += revenue;
            Storage.Balance += revenue;
            Storage.SaveData.Statistics.TapCount++;
            Storage.SaveData.Statistics.AchievementTapCount++;
            EventManager.OnAchievementUpdate(Achievement.Type.TapCount);
            GoogleAchievementsController.ReportMultitap();
            if (!isAutoClick)
                SoundManager.PlayTap();
            return revenue;
        }
        return CoreExtensions.Num0;
    }

    public void DropMoneyChest(FastBigNumber revenue)
    {
        _resources.GoodDeal.gameObject.SetActive(true);
        _resources.GoodDeal.AnimationState.ClearTracks();
        float dur =
            _resources.GoodDeal.AnimationState.SetAnimation(0, "GoodDeal", false).Animation.Duration;
        StartCoroutine(SwitchOffGoodDeal(dur, revenue));
    }
    
    [UsedImplicitly]
    private IEnumerator SwitchOffGoodDeal(float duration, FastBigNumber sum)
    {
        yield return new WaitForSeconds(duration);
        _resources.GoodDeal.gameObject.SetActive(false);
        Storage.Balance += sum;
        Storage.Capital += sum;
        Storage.Save(false);
        SpawnFlyingMoney(_resources.GoodDeal.transform.position + Vector3.up * 100, sum);
    }

    public void DoWorkaholicAnimation(bool isResurrection = false)
    {
        if (!isResurrection)
            MainCharacterAnimationController.PlayWorkaholic();
        _resources.Workaholic.gameObject.SetActive(true);
        _resources.Workaholic.AnimationState.ClearTracks();
        float dur =
            _resources.Workaholic.AnimationState.SetAnimation(0, "Workaholic", false).Animation.Duration;
        Invoke("SwitchOffWorkaholic", dur);
    }

    [UsedImplicitly]
    private void SwitchOffWorkaholic()
    {
        _resources.Workaholic.gameObject.SetActive(false);
    }

    #endregion



    #region BuildingMethods

    public BuildingInfo BuildingNext()
    {
        CurrentBuildingIndex = WrapAroundIndex(CurrentBuildingIndex + 1);
        return BuildingCurrent();
    }

    public BuildingInfo BuildingPrev()
    {
        CurrentBuildingIndex = WrapAroundIndex(CurrentBuildingIndex - 1);
        return BuildingCurrent();
    }

    public BuildingInfo PickBuildingNext()
    {
        var idx = WrapAroundIndex(CurrentBuildingIndex + 1);
        return BuildingInfos[idx];
    }

    public BuildingInfo PickBuildingPrev()
    {
        var idx = WrapAroundIndex(CurrentBuildingIndex - 1);
        return BuildingInfos[idx];
    }

    public BuildingInfo BuildingCurrent()
    {
        return BuildingInfos[CurrentBuildingIndex];
    }

    public void SetDragThreshold(bool isGameView)
    {
        _eventSystem.pixelDragThreshold = isGameView
            ? Mathf.FloorToInt(Screen.dpi * 1.3f / 2.54f)
            : 10;
    }

    #endregion


    #region Misc

    public static void AllBuildingRPS(out FastBigNumber sum, bool skipFire, bool ignoreTurbo = false)
    {
        sum = 0;
        for (var i = 0; i < Instance.BuildingInfos.Length; i++)
        {
            var building = Instance.BuildingInfos[i];
            if (building.Level == 0 || (skipFire && building.FiremanIsActive))
                continue;
            sum += building.GetRevenuePerSecond(ignoreTurbo);
        }
    }

    public int WrapAroundIndex(int idx)
    {
        var count = BuildingSelector.IconsCount;
        if (idx < 0)
            idx = count - 1;
        if (idx >= count)
            idx = 0;
        return idx;
    }

    public int WrapAroundIndexFull(int idx)
    {
        var count = BuildingInfos.Length;
        if (idx < 0)
            idx = count - 1;
        if (idx >= count)
            idx = 0;
        return idx;
    }

    #endregion




    #region TEST Methods

    [UsedImplicitly]
    public void Resurrection()
    {
        if (_ressurecting) return;
        _ressurecting = true;
        ServerApi.Progress(false, (isSuccess) =>
        {
            Storage.Resurrection();
            ServerApi.Progress(false, b => { _ressurecting = false; }, false, -1);

            AppMetrica.Instance.ReportEvent("Game", new Dictionary<string, object>
            {
                {"Ressurections", Storage.SaveData.Statistics.GameRestartCount}
            });
        }, true, -1);
    }

    private bool _ressurecting;

    #endregion

    public bool PushTokenRecieved { get; private set; }

    public void RequestPushToken()
    {
        if (PushTokenRecieved) return;
        UTNotifications.Manager.Instance.OnSendRegistrationId += (providerName, id) =>
        {
            PushTokenRecieved = true;
            Logger.Info("Received push token for '{0}' provider", providerName);
            
            if (string.IsNullOrEmpty(Storage.ServerData.PushToken) || Storage.ServerData.PushToken != id)
            {
                Storage.ServerData.PushToken = id;
                ServerApi.UpdatePushToken();
            }
        };
        UTNotifications.Manager.Instance.Initialize(false);
    }

    #endregion



    #region Unity life cycle
    [UsedImplicitly]
    public void ToogleLanguage()
    {
        ToogleLanguageStatic();
    }
    public static void ToogleLanguageStatic()
    {
        string code = LocalizationManager.CurrentLanguageCode;
        int idx = Lngs.FindIndex(s => s == code);
        idx++;
        if (idx >= Lngs.Count)
        {
            idx = 0;
        }
        LocalizationManager.CurrentLanguageCode = Lngs[idx];
        Storage.SaveData.LanguageCode = LocalizationManager.CurrentLanguageCode;

        EventManager.OnCrystalsChanged();
        EventManager.OnMoneyChanged();
        EventManager.OnAbilityUpgraded();
        EventManager.OnBuildingChanged();
        if (Instance != null)
        {
            EventManager.OnBuildingUpgraded(Instance.BuildingCurrent(), false);
        }
    }
    public void Awake()
    {
        print(RemoteParametersOverride.sbLog.ToString());
#if USE_LOGS
        print(ServerApi.BaseUrl);
#endif
        OffersButton.SetActive(false);
        PvpButton.SetActive(false);
        MoonButton.SetActive(false);
        Application.targetFrameRate = 30;
        RpcCostCacheIsCalculating = false;
        Initializing = true;

        RemoteParametersOverride.LoadParametersIfExist();

        _eventSystem = FindObjectOfType<EventSystem>();
        SetDragThreshold(false);

        var abilities = new List<SuperAbility>(FindObjectsOfType<SuperAbility>());
        abilities.Sort((a, b) => a.AbilityId.CompareTo(b.AbilityId));

        SuperAbilities = abilities.ToArray();
        abilities.Clear();

        BuildingView = FindObjectOfType<BuildingView>();
        BuildingView.Awake();

        Boss = _canvasTransform.GetComponentInChildren<Boss>(true);
        Fireman = _canvasTransform.GetComponentInChildren<Fireman>(true);
        Investor = _canvasTransform.GetComponentInChildren<Investor>(true);
        BuildingUpgradeView = _canvasTransform.GetComponentInChildren<BuildingUpgradeView>(true);
        StatsView = _canvasTransform.GetComponentInChildren<StatsView>(true);
        TechCardManager = _canvasTransform.GetComponentInChildren<TechCardManager>(true);
        ProgressAlert = _canvasTransform.GetComponentInChildren<ProgressAlert>(true);
        EarlyCollectView = _canvasTransform.GetComponentInChildren<EarlyCollectView>(true);
        OffersView = _canvasTransform.GetComponentInChildren<OffersView>(true);
        OffersRevenueView = _canvasTransform.GetComponentInChildren<OffersRevenueView>(true);
        AnimateCrystalls = _canvasTransform.GetComponentInChildren<AnimateCrystalls>(true);
        ImmersiveView = _canvasTransform.GetComponentInChildren<ImmersiveView>(true);
        TasksManager = _canvasTransform.GetComponentInChildren<TasksManager>(true);
        AchievementsView = _canvasTransform.GetComponentInChildren<AchievementsView>(true);
        ConcilRating = _canvasTransform.GetComponentInChildren<ConcilRating>(true);
        BuyTutor = _canvasTransform.GetComponentInChildren<BuyTutor>(true);

        StorageHolder.Init();
        PlayerInfo = new PlayerInfo();
        LoadBuildingInfos();
        FindObjectOfType<SoundManager>().Init();

        StorageHolder.Storage.Load();
        Storage.LastTimestampBeforeGetFocus = Storage.SaveData.LastTimestamp;
        ChangeBackground.Instance.SetBackground();
        for (int i = 0; i < BuildingInfos.Length; i++)
        {
            BuildingInfos[i].RecalcRpcInit();
        }
        TechCardManager.Init();
        UpdateSoundAndMusic();
        SuperAbility.UsageCount = new Dictionary<int, int>(5);
        _playerUpgradesView.Init();


        MainCharacterAnimationController mainCharacter = _canvasTransform.GetComponentInChildren<MainCharacterAnimationController>(true);
        mainCharacter.Awake();
        _canvasTransform = (RectTransform)_canvas.transform;
        StartCoroutine(CheckNewFire());
        SetFlag();

        for (var i = 0; i < SuperAbilities.Length; i++)
        {
            SuperAbilities[i].InitAbility();
        }

        Initializing = false;
        CollectPassiveRevenue();

        Splash.RpcCostCache = new FastBigNumber[1000];



        AppMetrica.Instance.ActivateWithAPIKey("YOUR_APPMETRICA_API_KEY");
        StartCoroutine(CouncilInfoRoutine(1f));
        StartCoroutine(PvpInfoRoutine(10));
        RemoveNotNeededLanguages();
        LocalizationManager.Sources[0].Import_Google(true);


        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = false;
        GooglePlayGames.PlayGamesPlatform.Activate();
        Social.localUser.Authenticate(success =>
        {
            if (success)
            {
                Debug.LogFormat("Authentication successful");
                string userInfo = "Username: " + Social.localUser.userName +
                                  "\nUser ID: " + Social.localUser.id +
                                  "\nIsUnderage: " + Social.localUser.underage;
                Debug.LogFormat(userInfo);
                _nicknameStep0.text = Social.localUser.userName;
            }
            else
            {
                Debug.LogFormat("Authentication failed");
            }
        });

        DailyReport.Init();
        IronSourceConfig.Instance.setClientSideCallbacks(true);
        IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY");
        IronSource.Agent.shouldTrackNetworkState(true);
    }

    public static void RemoveNotNeededLanguages()
    {
        string code = LocalizationManager.CurrentLanguageCode;
        int idx = Lngs.FindIndex(s => s == code);
        
        if (idx < 0 || idx > 2)
            idx = 1; // default is en
        LocalizationManager.CurrentLanguageCode = Lngs[idx];
        LocalizationManager.LocalizeAll();
    }

    private IEnumerator Start()
    {
        FindObjectOfType<TutorialManager>().Init(true);
        yield return new WaitForSeconds(2f);
        while (Boss.Active || MessageBox.AnyMessageActive || PanelManager.IsAnyVisible || PassiveRevenuePopup.Visible || ChestController.Instance.isActiveAndEnabled)
        {
            yield return new WaitForSeconds(0.5f);
        }
        UiDailyRevenue.OpenIfNeed();
    }


    private IEnumerator CouncilInfoRoutine(float delay = 10f)
    {
        yield return new WaitForSeconds(delay);
        ServerApi.ConcilInfo(data =>
        {
            if (data != null) RequestPushToken();
            if (data != null) StatsView.ShowWar();
            if (data == null)
                StartCoroutine(CouncilInfoRoutine(10f));
            else
                StartCoroutine(CouncilInfoRoutine(300f));
        });
    }

    private IEnumerator PvpInfoRoutine(float delay = 10f)
    {
        yield return new WaitForSeconds(delay);
        ServerApi.PvpGetInfo(raw =>
        {
            if (raw != null && raw.success && raw.data != null)
            {
                StartCoroutine(PvpInfoRoutine(raw.data.info_interval));
                PvpUiNotificationManager.Instance.ShowBattlePopups(raw.data.battles);
            }
            else
                StartCoroutine(PvpInfoRoutine(10f));
        });
    }

    public void SetFlag()
    {


        if (!string.IsNullOrEmpty(Storage.SaveData.CountryCode))
        {
            _flag.sprite = UnityEngine.Resources.Load<Sprite>("FlagsISO/" + Storage.SaveData.CountryCode);
            _flag.enabled = _flag.sprite != null ? true : false;

        }
        else
        {
            _flag.enabled = false;
        }

    }

    private IEnumerator PrepareRpcCostCache()
    {
        RpcCostCacheIsCalculating = true;
        Splash.RpcCostCacheSum = new FastBigNumber[10000];
        Splash.RpcCostCache = new FastBigNumber[10000];
        float watchdog = Time.realtimeSinceStartup;
        float begin = Time.realtimeSinceStartup;
        int end = Mathf.Min((int)Storage.TapLevel + 2000, 10000);
        FastBigNumber cost = new FastBigNumber(0);
        for (uint i = 1; i < end; i++)
        {
            cost += Storage.GetRevenuePerClickCost(i, false);
            Splash.RpcCostCacheSum[i] = cost;

            if (Time.realtimeSinceStartup - watchdog > 0.016f)
            {
                watchdog = Time.realtimeSinceStartup;
                yield return new WaitForEndOfFrame();
                
            }
        }
        RpcCostCacheIsCalculating = false;
        Logger.Info("<color=magenta>RpcCostCache READY {0:F1}</color>", Time.realtimeSinceStartup - begin);
    }
    
    private void LoadBuildingInfos()
    {
        CurrentBuildingIndex = 0;
        BuildingInfos = UnityEngine.Resources.LoadAll<BuildingInfo>("Buildings");
        for (int i = 0; i < BuildingInfos.Length; i++)
        {
            string name = BuildingInfos[i].name;
            BuildingInfos[i] = Instantiate(BuildingInfos[i]);
            BuildingInfos[i].name = name;
            BuildingInfos[i].Idx = i+1;
            BuildingInfos[i].Init();
        }
        var buildingInfoList = new List<BuildingInfo>(BuildingInfos);
        buildingInfoList.Sort((b1, b2) => String.CompareOrdinal(b1.name, b2.name));
        BuildingInfos = buildingInfoList.ToArray();
        buildingInfoList.Clear();
        

        var template = _buildingSelector.GetChild(0).gameObject;
        template.SetActive(false);
        for (int i = 0; i < BuildingInfos.Length; i++)
        {
            GameObject go = Instantiate(template);
            go.name = LocalizationManager.GetTermTranslation(BuildingInfos[i].BuildingName);
            go.transform.SetParent(_buildingSelector);
            go.transform.localScale = Vector3.one;
            go.GetComponent<BuildingSelectorViewItem>().Init(i);
            go.SetActive(true);
        }
        template.transform.SetParent(null);
        Destroy(template);
    }

    private IEnumerator DisableGroup()
    {
        yield return null;
        yield return null;
        yield return null;
        _buildingSelector.GetComponent<HorizontalLayoutGroup>().enabled = false;
        _buildingSelector.GetComponent<ContentSizeFitter>().enabled = false;
    }

    private void Update()
    {
        _timer -= Time.deltaTime;
        if (_timer > 0f)
        {
            return;
        }
        _timer = LogicPeriod;

        Storage.SaveData.LastTimestamp = CoreExtensions.Now;
        Storage.SaveData.ActiveGameDuration += LogicPeriod / 3600f;
        EventManager.OnLogicTick();

        if (!Storage.SaveData.RateShown)
        {
            if (_rateTimer == 0)
            {
                if (CoreExtensions.TotalSessionsDuration < 15)
                    _rateTimer = 240;
                else if (!Boss.Active && !PanelManager.IsAnyVisible && CoreExtensions.TotalSessionsDuration < 20)
                {
                    Storage.SaveData.RateShown = true;
                    Storage.Save(true);
                    _rate.Show();
                    _rateTimer = -100;
                }
            }
            else
                _rateTimer--;
        }
    }

    private void OnApplicationQuit()
    {
        Storage.SaveData.AppPaused = Storage.SaveData.LastTimestamp;
        Storage.Save(true);
        ScheduleNotification();
    }


    public void OnApplicationPauseProxy(bool isPausedNow, bool map)
    {
        if (!map)
        {
            CoreExtensions.Pause(isPausedNow);
            IronSource.Agent.onApplicationPause(isPausedNow);
            if (isPausedNow)
            {
                AppMetrica.Instance.OnPauseApplication();
            }
            else
            {
                AppMetrica.Instance.OnResumeApplication();
            }
        }

        if (isPausedNow || (Time.timeSinceLevelLoad < 5f))
        {
            if (isPausedNow)
            {
                Storage.SaveData.AppPaused = Storage.SaveData.LastTimestamp;
                Storage.Save(true);
                ServerApi.Progress(false, null, false, -1);
                if (!map)
                {
                    ScheduleNotification();
                }

                if (SuperAbility.UsageCount != null)
                {
                    foreach (var it in SuperAbility.UsageCount)
                    {
                        AppMetrica.Instance.ReportEvent("Game:AbilityUsagePerSession", new Dictionary<string, object>
                    {
                        {"Id"+it.Key, it.Value}
                    });
                    }
                }
                if (Storage.Capital > 1000)
                {
                    string cap = Storage.Capital.MoneyFormat(false);
                    cap = Regex.Replace(cap, "[^a-zA-Z]", string.Empty);
                    AppMetrica.Instance.ReportEvent("Game", new Dictionary<string, object>
                    {
                        {"Capital", cap}
                    });
                    string bal = Storage.Balance.MoneyFormat(false);
                    bal = Regex.Replace(bal, "[^a-zA-Z]", string.Empty);
                    AppMetrica.Instance.ReportEvent("Game", new Dictionary<string, object>
                    {
                        {"Balance", bal}
                    });
                }
            }
        }
        else
        {
            UTNotifications.Manager.Instance.CancelAllNotifications();
            if (!map)
            {
                CoreExtensions.TimeIsCorrected += OnTimeCorrected;
            }
        }
    }


    private void OnApplicationPause(bool isPausedNow)
    {
        print("OnApplicationPause " + isPausedNow);
        OnApplicationPauseProxy(isPausedNow, false);
    }

    #endregion

    #region Passive revenues

    public void CollectPassiveRevenue()
    {
        if (_passiveRevenueRoutineRunning) return;
        StartCoroutine(CollectPassiveRevenueRoutineV2());
    }
    
    private IEnumerator CollectPassiveRevenueRoutineV2(bool forNotif = false, DateTime? to = null, Action<FastBigNumber> callbackAction = null)
    {
        var passiveRevenuePopup = FindObjectOfType<PassiveRevenuePopup>();
        if (!forNotif)
        {
            _passiveRevenueRoutineRunning = true;
            for (int i = 0; i < BuildingInfos.Length; i++)
            {
                if (!BuildingInfos[i].Autocollect)
                    continue;
                passiveRevenuePopup.ShowSpinner();
                break;
            }
            
        }
        var calculationTime = Time.realtimeSinceStartup;
        float elapsedPassiveHours;
        if (!forNotif)
        {
            TimeSpan span = CoreExtensions.Now - Storage.SaveData.AppPaused;
            Logger.Info(">>> Now: {0}; AppPaused: {1}", Color.green, CoreExtensions.Now, Storage.SaveData.AppPaused);
            if (!Storage.SaveData.NotifCrystalsShown && span.TotalDays >= 3)
            {
                Storage.SaveData.NotifCrystalsShown = true;
                Storage.Save();
            }
            elapsedPassiveHours = (float)span.TotalHours;
        }
        else
            elapsedPassiveHours = (float)(to.Value - Storage.SaveData.AppPaused).TotalHours;

        float factor = 1.0f;
        if (Storage.Defaults.PassiveRevenueFactors != null)
        {
            foreach (var pr in Storage.Defaults.PassiveRevenueFactors)
            {
                if (elapsedPassiveHours < pr.Hours)
                    break;
                factor = pr.Factor;

            }
        }

        DateTime now;

        if (!forNotif)
        {
            now = Storage.SaveData.AppPaused + TimeSpan.FromHours(Mathf.Min(elapsedPassiveHours, 10));
            yield return null;
        }
        else
            now = to.Value;

        Stopwatch stopwatch = Stopwatch.StartNew();
        
        for (int i = 0; i < BuildingInfos.Length; i++)
        {
            var bi = BuildingInfos[i];
            if (bi.Level == 0)
                continue;
            if (!bi.Autocollect)
                continue;
            bi.CacheBeginGenerating();
            if (!forNotif)
            {
                bi.CorrectBeginTime(now);
            }
        }
        FastBigNumber sum = 0;
        for (int i = 0; i < BuildingInfos.Length; i++)
        {
            var bi = BuildingInfos[i];
            if (bi.Level == 0)
                continue;
            if (!bi.Autocollect)
                continue;

            float cycles = Mathf.Min(elapsedPassiveHours, 10) * 60 * 60 / BuildingInfos[i].CollectionTime;

            // вычитаем профит от пожаров

            float fireCycles = 0;

            DateTime fireEnd = bi.FiremanBeginWork + bi.FiremanDuration;
            
            if (bi.FiremanDuration.TotalSeconds > 0 && fireEnd > Storage.SaveData.AppPaused)
            {
                var fireDuration = bi.FiremanDuration;

                // Обрезать начало
                if (bi.FiremanBeginWork < Storage.SaveData.AppPaused)
                {
                    fireDuration -= (Storage.SaveData.AppPaused - bi.FiremanBeginWork);
                }
                // Обрезать конец
                if (fireEnd > now)
                {
                    fireDuration -= fireEnd - now;
                }

                if (fireDuration.TotalSeconds > 0)
                {
                    fireCycles = (float)fireDuration.TotalSeconds / BuildingInfos[i].CollectionTime;
                }
            }

            cycles = Mathf.Max(0, cycles - fireCycles);

            // сумма за пассивное время

            var rpc = BuildingInfos[i].GetRevenuePerCollect();
            if (rpc.IsNegative)
            {
                Logger.Info(
                    "<color=yellow>!!! NEGATIVE RPC {0}; Cycles {1}; B#{2} !!!</color>", 
                    rpc.MoneyFormat(true), cycles, bi.Idx);
            }
            sum += rpc.Multiply(cycles);
            
            if (!forNotif && stopwatch.ElapsedMilliseconds > 12)
            {
                
                yield return null;
                stopwatch.Reset();
                stopwatch.Start();
            }
        }

        if (!forNotif)
        {
            // по следам пожаров

            int activeFires = 0;
            int limit = CanSecondFire() ? 2 : 1;
            for (int i = 0; i < BuildingInfos.Length; i++)
            {
                if (!BuildingInfos[i].FiremanIsActive)
                    continue;
                activeFires++;
                if (activeFires <= limit)
                    continue;
                BuildingInfos[i].FiremanBeginWork = default(DateTime);
            }
        }

        if (!forNotif)
            yield return null;
        Logger.Info(
            "Passive time ({3:F1}s) factor for {0:F2} hours is {1:F2}; Sum before factor: {2}", 
            elapsedPassiveHours, factor, sum.MoneyFormat(true), Time.realtimeSinceStartup - calculationTime);
        sum = sum.Multiply(TechCardManager.PassiveRevenueBonus * factor);

        if (!forNotif)
        {
            Logger.Info("Passive revenue: {0}", sum.MoneyFormat(true));
            Storage.Balance += sum;
            Storage.Capital += sum;
            Storage.Save();
            
            _passiveRevenueRoutineRunning = false;
            passiveRevenuePopup.Show(sum, elapsedPassiveHours);
        }
        else
        {
            callbackAction(sum);
        }
    }
    
    private IEnumerator CollectPassiveRevenueRoutine(bool forNotif = false, DateTime? to = null, Action<FastBigNumber> callbackAction = null)
    {
        if (!forNotif)
        {
            _passiveRevenueRoutineRunning = true;
            FindObjectOfType<PassiveRevenuePopup>().ShowSpinner();
        }
        var calculationTime = Time.realtimeSinceStartup;
        float elapsedPassiveHours;
        if (!forNotif)
        {
            TimeSpan span = CoreExtensions.Now - Storage.SaveData.AppPaused;
            if (!Storage.SaveData.NotifCrystalsShown && span.TotalDays >= 3)
            {
                Storage.SaveData.NotifCrystalsShown = true;
                Storage.Save(false);
            }
            elapsedPassiveHours = (float)span.TotalHours;
        }
        else
            elapsedPassiveHours = (float)(to.Value - Storage.SaveData.AppPaused).TotalHours;

        float factor = 1.0f;
        if (Storage.Defaults.PassiveRevenueFactors != null)
        {
            foreach (var pr in Storage.Defaults.PassiveRevenueFactors)
            {
                if (elapsedPassiveHours < pr.Hours)
                    break;
                factor = pr.Factor;

            }
        }

        DateTime now;

        if (!forNotif)
        {
            now = Storage.SaveData.AppPaused + TimeSpan.FromHours(Mathf.Min(elapsedPassiveHours, 10));
            yield return null;
        }
        else
            now = to.Value;

        Stopwatch stopwatch = Stopwatch.StartNew();
        
        for (int i = 0; i < BuildingInfos.Length; i++)
        {
            var bi = BuildingInfos[i];
            if (bi.Level == 0)
                continue;
            if (!bi.Autocollect)
                continue;
            bi.CacheBeginGenerating();
            if (!forNotif)
            {
                bi.CorrectBeginTime(now);
            }
        }
        FastBigNumber sum = 0;
        for (int i = 0; i < BuildingInfos.Length; i++)
        {
            var bi = BuildingInfos[i];
            if (bi.Level == 0)
                continue;
            if (!bi.Autocollect)
                continue;

            TimeSpan collectionTimeSpan = TimeSpan.FromSeconds(bi.CollectionTime);
            List<PassiveRevenueFire> fires = new List<PassiveRevenueFire>(5);
            fires.Add(new PassiveRevenueFire
            {
                Duration = bi.FiremanDuration,
                Begin = bi.FiremanBeginWork,
                End = bi.FiremanBeginWork+bi.FiremanDuration
            });
            if (bi.FiremanBeginWorkPlan != null)
            {
                for (int j = 0; j < bi.FiremanBeginWorkPlan.Count; j++)
                {
                    if (bi.FiremanBeginWorkPlan[j] > now)
                        continue;
                    fires.Add(new PassiveRevenueFire
                    {
                        Duration = bi.FiremanDurationPlan[j],
                        Begin = bi.FiremanBeginWorkPlan[j],
                        End = bi.FiremanBeginWorkPlan[j]+bi.FiremanDurationPlan[j]
                    });
                }
            }

            DateTime from = bi.BeginGeneratingCached + collectionTimeSpan;
            // speedup
            if (from > now)
            {
                from -= TimeSpan.FromHours(Mathf.Min(elapsedPassiveHours, 10));
            }
            
            while (from <= now)
            {
                bool skip = false;
                int skipK = 0;
                for (int k = 0; k < fires.Count; k++)
                {
                    if (from >= fires[k].Begin)
                    {
                        if (from <= fires[k].End)
                        {
                            skip = true;
                            skipK = k;
                            break;
                        }
                    }
                }
                if (skip)
                {
                    from = fires[skipK].End;
                }
                else
                {
                    sum += bi.GetRevenueForTime(from - collectionTimeSpan, bi.CollectionTime);
                    if (!forNotif && stopwatch.ElapsedMilliseconds > 12)
                    {
                        yield return null;
                        stopwatch.Reset();
                        stopwatch.Start();
                    }
                }

                from += collectionTimeSpan;

            }
            if (!forNotif)
            {
                if (fires.Count > 0)
                {
                    var fire = fires[fires.Count - 1];
                    bi.FiremanBeginWork = fire.Begin;
                    bi.FiremanDuration = fire.Duration;
                }
                bi.FiremanBeginWorkPlan = null;
                bi.FiremanDurationPlan = null;
            }
        }

        int activeFires = 0;
        int limit = CanSecondFire() ? 2 : 1;
        for (int i = 0; i < BuildingInfos.Length; i++)
        {
            if (!BuildingInfos[i].FiremanIsActive)
                continue;
            activeFires++;
            if (activeFires <= limit)
                continue;
            BuildingInfos[i].FiremanBeginWork = default(DateTime);
        }

        if (!forNotif)
            yield return null;
        Logger.Info("Passive time ({3:F1}s) factor for {0:F2} hours is {1:F2}; Sum before factor: {2}", elapsedPassiveHours, factor, sum.MoneyFormat(true), Time.realtimeSinceStartup - calculationTime);
        sum = sum.Multiply(TechCardManager.PassiveRevenueBonus * factor);

        if (!forNotif)
        {
            print(string.Format("Passive revenue: {0}", sum.MoneyFormat(true)));
            Storage.Balance += sum;
            Storage.Capital += sum;
            Storage.Save();

            FindObjectOfType<PassiveRevenuePopup>().Show(sum, 0f);
            _passiveRevenueRoutineRunning = false;
        }
        else
        {
            callbackAction(sum);
        }
    }
    
    #endregion Passive revenues




#region Helpers
    [Serializable]
    public class Resources
    {
        [Tooltip("Доллар выпадающий по тапу")]
        public Transform Bucks;
        [Tooltip("Пачка долларов выпадающая по тапу")]
        public Transform BucksBundle;
        [Tooltip("Слиток золота выпадающий по тапу")]
        public Transform BucksGoldRain;
        [Tooltip("Cундук с деньгами")]
        public SkeletonGraphic GoodDeal;
        [Tooltip("Анимация трудоголика")]
        public SkeletonGraphic Workaholic;
        [Tooltip("Текст с суммой заработанных денег, отлетающий вверх")]
        public Transform FlyingoffMoney;
        [Tooltip("Анимация разлетающихся денежных знаков")]
        public Transform CashExplosion;
        [Tooltip("Анимация разлетающихся денежных знаков при сборе")]
        public Transform CashExplosionCollect;
        [Tooltip("Замок над некупленным зданием")]
        public GameObject BuildingLock;

        public DisableTimer LawVotingPopup;

        public Text LawVotingPopupText;
    }

    public bool PassiveRevenueRoutineRunning { get { return _passiveRevenueRoutineRunning; } }

    private RectTransform CreateBuks(Vector2 locPos, Transform prefab, string revenue)
    {
        if (prefab == null)
            Logger.Warn("Spawning prefab is null: '{0}', '{1}'", _resources.Bucks, _resources.BucksBundle);
        RectTransform bks = EZ_PoolManager.Spawn(prefab, Vector3.zero, Quaternion.identity).transform as RectTransform;
        bks.SetParent(_tapMoneyRect);
        bks.localPosition = locPos;
        bks.localScale = Vector3.one;
        bks.SetSiblingIndex(1);
        SpawnFlyingMoney(locPos, revenue);
        return bks;
    }

    public void SpawnFlyingMoney(Vector3 pos, FastBigNumber revenue)
    {
        Vector3 locPos = _tapMoneyRect.InverseTransformPoint(pos);
        SpawnFlyingMoney(locPos, revenue.MoneyFormat(true));
    }

    public void SpawnFlyingMoney(Vector3 locPos, string revenue)
    {
        RectTransform textAsBuks =
            EZ_PoolManager.Spawn(_resources.FlyingoffMoney, Vector3.zero, Quaternion.identity).transform as RectTransform;
        textAsBuks.SetParent(_tapMoneyRect);
        textAsBuks.localPosition = locPos;
        textAsBuks.localScale = Vector3.one;
        textAsBuks.SetSiblingIndex(1);
        textAsBuks.GetComponent<Text>().text = revenue;
    }

    private IEnumerator CheckNewFire()
    {
        if (!Application.isEditor)
        {
            yield return new WaitForSeconds(300);
        }
        while (true)
        {
            yield return new WaitForSeconds(10);
            if (Boss.Active)
            {
                continue;
            }
            PlanFireAtTime(CoreExtensions.Now, false);
            PlanFireAtTime(CoreExtensions.Now, false, true);
        }
    }

    private void PlanFireForFuture()
    {
        DateTime startUtc = Storage.LastFireman;
        if (Math.Abs((CoreExtensions.Now - startUtc).TotalDays) > 1)
        {
            startUtc = CoreExtensions.Now;
        }

        DateTime dtDestEndUtc = startUtc + TimeSpan.FromDays(1);
        TimeSpan checkStep = TimeSpan.FromMinutes(Storage.Defaults.FiremanPassiveModeCheckEveryMin);

        DateTime dtCur = startUtc;
        while (dtCur < dtDestEndUtc)
        {
            PlanFireAtTime(dtCur, true);
            PlanFireAtTime(dtCur, true, true);
            dtCur += checkStep;
        }
        Storage.Save(true);
    }

    private bool CanFirstFire()
    {
        int builtCount = 0;
        for (int i = 0; i < BuildingInfos.Length; i++)
        {
            if (BuildingInfos[i].Level == 0)
                continue;
            builtCount++;
        }
        return builtCount >= 3 && Storage.Capital >= _firstFireCapital;
    }

    private bool CanSecondFire()
    {
        int builtCount = 0;
        for (int i = 0; i < BuildingInfos.Length; i++)
        {
            if (BuildingInfos[i].Level == 0)
                continue;
            builtCount++;
        }
        return builtCount >= 5 && Storage.Capital >= _secondFireCapital && CanFirstFire();
    }

    private void PlanFireAtTime(DateTime utcNow, bool forPassive, bool second = false)
    {
        bool canFirstFire = CanFirstFire();
        bool canSecondFire = CanSecondFire();

        if (!second && !canFirstFire)
        {
            return;
        }
        if (second && !canSecondFire)
        {
            return;
        }

        DateTime lastFire;
        if (forPassive)
        {
            lastFire = Storage.LastFiremanForPassive;
        }
        else
        {
            lastFire = second ? Storage.SaveData.LastFireB : Storage.SaveData.LastFireA;
        }

        var latestFireEnd = new DateTime();
        var maxStart = new DateTime();
        for (int i = 0; i < BuildingInfos.Length; i++)
        {
            DateTime end = BuildingInfos[i].FiremanBeginWork + BuildingInfos[i].FiremanDuration;
            if (BuildingInfos[i].FiremanBeginWork > maxStart)
                maxStart = BuildingInfos[i].FiremanBeginWork;
            if (end > utcNow)
            {
                continue;
            }
            if (end > latestFireEnd)
                latestFireEnd = end;
        }

        // Запас для коллекта (по тапу идёт подсчёт ближайшего пожара)
        latestFireEnd += TimeSpan.FromMinutes(3);
        maxStart += TimeSpan.FromMinutes(3);

        if (latestFireEnd > utcNow || maxStart > utcNow)
        {
            return;
        }

        float timeoutMinutes = second
            ? Storage.Defaults.FiremanTimeoutBeforeNextFireMin2
            : Storage.Defaults.FiremanTimeoutBeforeNextFireMin;
        TimeSpan nextFireTimeout = TimeSpan.FromMinutes(timeoutMinutes);
        TimeSpan oppositeFireTimeout = TimeSpan.FromMinutes(Storage.Defaults.FiremanTimeoutOppositeMin);
        DateTime lastFireStart = !second ? Storage.SaveData.LastFireStartB : Storage.SaveData.LastFireStartA;
        if (lastFire + nextFireTimeout > utcNow || lastFireStart + oppositeFireTimeout > utcNow)
        {
            return;
        }

        float chance = forPassive
            ? Storage.Defaults.FiremanChancePassiveMode
            : Storage.Defaults.FiremanChanceActiveMode;
        var law = Storage.SaveData.CurrentLaw;
        if (law != null && law.BonusType == LawBonusType.DecreaseFireChance)
        {
            if (law.EndTime >= CoreExtensions.Now.ToUniversalTime())
            {
                chance *= law.Value;
            }
        }
        if (Random.value > chance)
        {
            return;
        }


        // Выбираем здание
        var validBuildings = new List<FireChance>(10);

        float distTotal = 0;
        int occupiedBySecondCounter = 0;
        for (int i = 0; i < BuildingInfos.Length; i++)
        {
            if (BuildingInfos[i].Level <= 15)
            {
                continue;
            }
            if (BuildingInfos[i].FiremanIsActive || BuildingInfos[i].FiremanWillBeActiveAt(utcNow))
            {
                occupiedBySecondCounter++;
                continue;
            }

            if (BuildingInfos[i].FiremanBeginWork + BuildingInfos[i].FiremanDuration + nextFireTimeout > utcNow)
                continue;

            float weight = Storage.Defaults.FiremanBuildingDistribution[i];
            validBuildings.Add(new FireChance {Chance = weight, Idx = i});
            distTotal += weight;
        }
        if (occupiedBySecondCounter >= 2)
        {
            return;
        }
        else if (occupiedBySecondCounter >= 1 && !canSecondFire)
        {
            return;
        }
        for (int i = 0; i < validBuildings.Count; i++)
        {
            FireChance fc = validBuildings[i];
            fc.Chance /= distTotal;
            if (i > 0)
            {
                fc.Chance += validBuildings[i - 1].Chance;
            }
            validBuildings[i] = fc;
        }

        if (validBuildings.Count == 0)
        {
            return;
        }

        BuildingInfo fireBi = null;
        float fireRnd = Random.value;
        for (int i = 0; i < validBuildings.Count; i++)
        {
            bool inFirst = i == 0 && fireRnd <= validBuildings[i].Chance;
            bool inNext = i > 0 && (fireRnd > validBuildings[i - 1].Chance && fireRnd <= validBuildings[i].Chance);
            if (!inFirst && !inNext)
            {
                continue;
            }
            fireBi = BuildingInfos[validBuildings[i].Idx];
            break;
        }

        // Вычисляем длительность
        float duration;
        if (Storage.Defaults.FiremanTimeOverride != null && Storage.Defaults.FiremanTimeOverride.Length > 0)
        {
            duration = Storage.Defaults.FiremanTimeOverride[0];
        }
        else
        {
            duration = fireBi.BaseLevel * 60;
        }
        for (int i = 1; i < fireBi.BaseLevel; i++)
        {
            if (Storage.Defaults.FiremanTimeOverride != null && Storage.Defaults.FiremanTimeOverride.Length > i)
            {
                duration = Storage.Defaults.FiremanTimeOverride[i];
            }
            else
            {
                duration += (duration + Storage.Defaults.FiremanStepTimeHours * 60);
            }
        }
        duration /= 60.0f;
        duration = Mathf.Min(duration, Storage.Defaults.FiremanMaxDurationHours);

        float minDur = duration - duration * Storage.Defaults.FiremanDurationRange;
        float dur = Random.Range(minDur, duration);

        if (forPassive)
        {
            if (fireBi.FiremanDurationPlan == null)
            {
                fireBi.FiremanDurationPlan = new List<TimeSpan>(5);
                fireBi.FiremanBeginWorkPlan = new List<DateTime>(5);
            }
            fireBi.FiremanDurationPlan.Add(TimeSpan.FromHours(dur));
            fireBi.FiremanBeginWorkPlan.Add(utcNow);
        }
        else
        {
            fireBi.FiremanDuration = TimeSpan.FromHours(dur);
            fireBi.FiremanBeginWork = utcNow;
            if (second)
            {
                Storage.SaveData.LastFireB = utcNow + fireBi.FiremanDuration;
                Storage.SaveData.LastFireStartB = utcNow;
            }
            else
            {
                Storage.SaveData.LastFireA = utcNow + fireBi.FiremanDuration;
                Storage.SaveData.LastFireStartA = utcNow;
            }
        }

        float crystalsFloat = fireBi.BaseLevel
            * Storage.Defaults.FiremanCrystalsCoef
            * Storage.Defaults.FiremanCrystalsBuildingCoefs[fireBi.Idx - 1]
            * Storage.Defaults.FiremanCrystalsLevelCoefs[fireBi.BaseLevel];
        if (crystalsFloat < 0)
        {
            crystalsFloat = 1;
        }
        fireBi.FiremanCrystals = Mathf.FloorToInt(crystalsFloat);

        if (!forPassive)
        {
            if (CurrentBuildingIndex == fireBi.Idx - 1)
            {
                Fireman.Init(fireBi, BuildingView.CurrentBuilding);
            }
            else
            {
                CurrentBuildingIndex = fireBi.Idx - 1;
            }
        }
    }
    #region Notifications
    private readonly Dictionary<string, string> _notifUserData = new Dictionary<string, string> {{"notification_group_summary", "g"}};

    public void ScheduleNotification()
    {
        print("Schedule all notifs");
        UTNotifications.Manager.Instance.CancelAllNotifications();
        UTNotifications.Manager.Instance.SetBadge(0);


        if (Storage.SaveData.IsNotifDisabled)
        {
            return;
        }


        #region UniversalNotifications

        if (ConcilRating.ConcilInfo != null)
        {
            if (ConcilRating.ConcilInfo.state == ServerResponseConcilInfoRawData.State.reign)
            {
                if (ConcilRating.TimeToVoting.TotalMinutes > 0)
                {
                    UTNotifications.Manager.Instance.ScheduleNotification(
                        System.DateTime.Now + ConcilRating.TimeToVoting,
                        LocalizationManager.GetTermTranslation("Notif/VotingBegin"),
                        LocalizationManager.GetTermTranslation("Notif/VotingBeginInfo"),
                        (int) NotificationTypes.VotingWillEnaddd,
                        _notifUserData);
                }
            }
        }

        
        
        if (Storage.SaveData.RevenueX2End24Hours > CoreExtensions.Now)
        {
            UTNotifications.Manager.Instance.ScheduleNotification(
                Storage.SaveData.RevenueX2End24Hours,
                LocalizationManager.GetTermTranslation("Notif/DoubleRevenueEnd/Title"),
                LocalizationManager.GetTermTranslation("Notif/DoubleRevenueEnd/Info"),
                (int) NotificationTypes.DoubleRevenueEnd,
                _notifUserData);
        }


        _passiveNotifId = 20;
        DailyNotification((int) TimeSpan.FromHours(1).TotalSeconds, ScheduleRevenueNotification);
        DailyNotification((int) TimeSpan.FromHours(8).TotalSeconds, ScheduleRevenueNotification);

        if (!Storage.SaveData.NotifCrystalsShown)
        {
            UTNotifications.Manager.Instance.ScheduleNotification(
                (int) TimeSpan.FromHours(72).TotalSeconds,
                string.Format(LocalizationManager.GetTermTranslation("Notif/RevenueCrystal/Title"), Storage.Defaults.CrystalsForNotif),
                LocalizationManager.GetTermTranslation("Notif/RevenueCrystal/Info"),
                (int) NotificationTypes.CheckYourCTMAgain,
                _notifUserData);
        }

        if (ServerApi.MoonInfo != null)
        {
            if (ServerApi.MoonInfo.@base != null)
            {
                if (!string.IsNullOrEmpty(ServerApi.MoonInfo.@base.upgrading_until))
                {
                    var dt = ServerApi.MoonInfo.@base.UpgradingUntil - CoreExtensions.UnbiasedNowServer;
                    if (dt.TotalSeconds > 1)
                    {
                        UTNotifications.Manager.Instance.ScheduleNotification(
                            (int) dt.TotalSeconds,
                            ServerApi.MoonInfo.@base.level == 0
                                ? LocalizationManager.GetTermTranslation("Notif/MoonBuild")
                                : LocalizationManager.GetTermTranslation("Notif/MoonUpgrade"),
                            LocalizationManager.GetTermTranslation("Notif/MoonInfo"),
                            (int) NotificationTypes.MoonBaseBuilding,
                            _notifUserData);
                    }
                }
            }
        }

        int lastFireIdx = 0;
        DateTime lastFireBegin = new DateTime();
        for (int i = 0; i < BuildingInfos.Length; i++)
        {
            if (BuildingInfos[i].FiremanBeginWork <= lastFireBegin) continue;
            lastFireBegin = BuildingInfos[i].FiremanBeginWork;
            lastFireIdx = i;
        }
        if (BuildingInfos[lastFireIdx].FiremanBeginWork + global::Fireman.Duration(BuildingInfos[lastFireIdx]) >
            CoreExtensions.Now)
        {
            TimeSpan dt = BuildingInfos[lastFireIdx].FiremanBeginWork + global::Fireman.Duration(BuildingInfos[lastFireIdx]) - CoreExtensions.Now;
            UnityEngine.MonoBehaviour.print("Fire notif after: " + dt.ToShortProgressTime());
            UTNotifications.Manager.Instance.ScheduleNotification(
                (int) dt.TotalSeconds,
                LocalizationManager.GetTermTranslation("Notif/Fire/Title"),
                string.Format(LocalizationManager.GetTermTranslation("Notif/Fire/Info"), LocalizationManager.GetTermTranslation(BuildingInfos[lastFireIdx].BuildingName)),
                (int) NotificationTypes.FireInBuilding,
                _notifUserData);
        }

        DateTime lastReadyAt = CoreExtensions.Now;
        foreach (SuperAbility ability in SuperAbilities)
        {
            if (ability.AbilityState == SuperAbility.State.Restoring || ability.AbilityState == SuperAbility.State.InUse)
            {
                if (ability.ReadyAt > lastReadyAt)
                    lastReadyAt = ability.ReadyAt;
            }
        }
        if ((lastReadyAt - CoreExtensions.Now).TotalSeconds > 60)
        {
            UTNotifications.Manager.Instance.ScheduleNotification(
                (int) (lastReadyAt - CoreExtensions.Now).TotalSeconds,
                LocalizationManager.GetTermTranslation("Notif/Abilities/Title"),
                LocalizationManager.GetTermTranslation("Notif/Abilities/Info"),
                (int) NotificationTypes.ReturnForAbility,
                _notifUserData);
        }
#endregion UniversalNotifications
    }
    int _passiveNotifId;
    void ScheduleRevenueNotification(FastBigNumber revenue, int delaySeconds)
    {
        Logger.Info(
            "<color=yellow>{0} ({3}) for {1}. {2}</color>", 
            (revenue + Storage.Balance).MoneyFormat(true), TimeSpan.FromSeconds(delaySeconds), DateTime.Now.ToString("G"), revenue.MoneyFormat(true));
        FastBigNumber limit = 100;
        if (revenue > limit)
            UTNotifications.Manager.Instance.ScheduleNotification(
                delaySeconds,
                string.Format(LocalizationManager.GetTermTranslation("Notif/Revenue/Title"), (revenue + Storage.Balance).MoneyFormat(true)),
                LocalizationManager.GetTermTranslation("Notif/Revenue/Info"),
                _passiveNotifId ++,
                _notifUserData);

    }


    void DailyNotification(int seconds, Action<FastBigNumber, int> callback)
    {
        StartCoroutine(CollectPassiveRevenueRoutineV2(forNotif: true,
            to: Storage.SaveData.AppPaused + TimeSpan.FromSeconds(seconds),
            callbackAction: number => { callback(number, seconds); }));
    }

    #endregion
    
    void OnTimeCorrected()
    {
        Debug.Log($"Restored: Calculating passive revenue for {(CoreExtensions.Now - Storage.SaveData.AppPaused).ToProgressTime()}"); 
        Debug.Log($"Restored: Calculating passive revenue for {(CoreExtensions.Now-Storage.SaveData.AppPaused)}");
        CollectPassiveRevenue();
        CoreExtensions.TimeIsCorrected = null;
    }

    struct FireChance
    {
        public float Chance;
        public int Idx;
    }

    struct PassiveRevenueFire
    {
        public DateTime Begin;
        public DateTime End;
        public TimeSpan Duration;
    }
    #endregion Helpers
}
