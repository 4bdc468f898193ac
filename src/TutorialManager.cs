/*
 * Runs the first-session tutorial, whose progress lives in the saved integer
 * Statistics.TutorialStep. Init decides whether to show the sign-up dialog, and the sign-up reply
 * moves a new player from step 0 to 1. From then on each money change goes through
 * EventManagerOnMoneyChanged, which checks the threshold for the current step, advances the
 * counter and starts a guided lesson: a message box, an arrow and a hand pinned to one button.
 * ShowHand stores a single pending target and action in _tapTarget and _tapAction, and HandOnTap
 * runs the action once. The lesson code keeps a temporarily lifted UI element in _rectMeta until
 * it is restored. SetTutorialStep rebuilds the screen layout from the current step, and from step
 * 5 on it also picks the small hint shown above the abilities bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ArabicSupport;
using DG.Tweening;
using I2.Loc;
using JetBrains.Annotations;
using Security;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Random = UnityEngine.Random;
using VacuumShaders.CurvedWorld_Example;


public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Tap level that splits the small hint's goals: below 32 the hint asks for tap upgrades, and
    /// at 32 or above SetTutorialStep moves on to the first building's level.
    /// </summary>
    public const int SmallTutorialTapLevel = 32;
    
    /// <summary>
    /// Which goal the small hint currently shows. SetTutorialStep chooses it and OnSmallTutorTap
    /// reads it; None and Building make a tap on the hint do nothing.
    /// </summary>
    enum SmallTutorStep
    {
        None, Tap, Building, AutoCollect, Prestige
    } 

    /// <summary>Values of Statistics.TutorialStep: 0 before sign-up, 1 the first lesson, 11 all done.</summary>
    public enum Step
    {
        /// <summary>
        /// The code compares TutorialStep with plain integers from 0 to 10 as well; only these
        /// three values have names.
        /// </summary>
        FacebookLoginNeed = 0,
        Target_Building1 = 1,
        Done = 11
    }
    
    [SerializeField]
    private GameObject _initDialog;
    [SerializeField]
    private GameObject _initDialogButtonText;
    [SerializeField]
    private GameObject _immersiveButton;
    [SerializeField]
    private GameObject _leftBuildingButton;
    [SerializeField]
    private GameObject _rightBuildingButton;
    [SerializeField]
    private Dropdown _countryDropdown;
    [SerializeField]
    private RectTransform _tap;
    [SerializeField]
    private RectTransform _arrow;
    [SerializeField]
    private CanvasGroup _bottomBar;
    [SerializeField]
    private RectTransform _initDialogSpinner;
    [SerializeField]
    private RectTransform _initDialogSpinner2;
    
    [SerializeField] 
    private RectTransform _buyReset;
    [SerializeField]
    private RectTransform _tutorMessageParent;

    [SerializeField]
    private AdvancedToggle _tapUpgradesButton;
    [SerializeField]
    private AdvancedToggle _shopButton;
    [SerializeField]
    private AdvancedToggle _labButton;
    [SerializeField]
    private AdvancedToggle _coucilButton;
    [SerializeField]
    private Button _buyBuildingButton;
    [SerializeField]
    private Button _resurrectionButton;
    [SerializeField]
    private Button _tasksButton;
    [SerializeField]
    private Button _pvpButton;
    [SerializeField]
    private Button _moonButton;
    [SerializeField]
    private Panel _shoPanel;
    [SerializeField]
    private Panel _councilPanel;
    [SerializeField]
    private Panel _labPanel;
    [SerializeField]
    private Panel _upgradesPanel;

    [SerializeField] 
    private InputField _nicknameStep0;
    
    [SerializeField]
    private GameObject _achievementsTab;
    [SerializeField]
    private GameObject _tasksTab;

    [SerializeField] 
    private RectTransform _supers;

    [SerializeField]
    private GameObject _smallTutor;
    [SerializeField]
    private Localize _smallTutorText;
    /// <summary>
    /// Y position of the abilities bar, read once in Awake. While the small hint is shown, the hint
    /// takes this height and the bar is lifted to three times it.
    /// </summary>
    private float _supersInitialPos;

    /// <summary>
    /// Set while the PvP map lesson is running, so the step-9 council lesson cannot start on top of
    /// it. Both the lesson's close callback and its 10-second timeout clear it.
    /// </summary>
    private bool _lockTutor;
    
    /// <summary>
    /// Keeps a country code next to its translated name, so that sorting by name keeps the two
    /// together.
    /// </summary>
    private struct CounrtyEntry
    {
        public string Code;
        public string Name;
    }

    /// <summary>
    /// Two-letter codes offered in the sign-up dropdown. Each one is also looked up as a
    /// localization term under Countries/ and as a flag sprite under FlagsISO/. The order of this
    /// array never reaches the dropdown, because ShowInitialDialog sorts by translated name.
    /// </summary>
    private readonly string[] _countriesTopGDP = new[]
    {"US", "CN", "JP", "DE", "GB", "FR", "IN", "IT", "BR", "CA", "KR", "RU", "AU", "ES", "MX", "ID", "NL", "TR", "CH",
        "SA", "AR", "TW", "SE", "NG", "PL", "BE", "TH", "NO", "IR", "AT", "AE", "EG", "ZA", "MY", "IL", "DK", "CO", "SG",
        "PH", "PK", "CL", "VE", "IE", "FI", "BD", "PT", "GR", "PE", "VN", "QA", "CZ", "RO", "KZ", "DZ", "NZ", "IQ", "KW",
        "HU", "MA", "AO", "PR", "EC", "UA", "SK", "SD", "LK", "DO", "MM", "UZ", "GT", "ET", "KE", "OM", "LU", "BY", "AZ",
        "UY", "CR", "PA", "LB", "AM", "MD"};
    
    /// <summary>
    /// Runs parallel to the dropdown options, so a dropdown index maps straight to a country code.
    /// It is filled only by ShowInitialDialog.
    /// </summary>
    private List<string> _countryCodes;

    /// <summary>
    /// Layout state of the element a lesson has lifted with Pop. Each lesson calls Restore and sets
    /// it to null before the next lesson pops something, because a second Pop would overwrite the
    /// first saved state.
    /// </summary>
    private RectMeta _rectMeta;
    private Storage.Data.PlayerGenderAndRace _genderAndRace;
    
    private static TutorialManager _instance;
    
    private bool _breakTutorial;
    private SmallTutorStep _smallTutorStep = SmallTutorStep.None;
    
    public bool SkipProfileAlert;


    public static TutorialManager Instance
    {
        // Falls back to a scene search when the property is read before Awake has assigned the
        // instance.
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<TutorialManager>();
            }
            return _instance;
        }
        private set { _instance = value; }
    }

    public bool BreakTutorial
    {
        get { return _breakTutorial; }
        // Turning the flag on while a hand is still pending fires the hand as if its target had
        // been tapped. The stored action runs, the listener is removed, the layout is rebuilt and
        // the bottom bar takes input again. Turning it off only stores the value.
        set
        {
            _breakTutorial = value;
            // Without a pending action there is nothing to cancel, and only the flag is stored.
            if (value && _tapAction != null)
            {
                if (_tapTarget is Button) HandOnTap();
                else if (_tapTarget is Toggle) HandOnTap(true);
                SetTutorialStep();
                _bottomBar.blocksRaycasts = true;    
            }
        }
    }
    
    public bool InitialDialogVisible
    {
        get { return _initDialog.activeSelf; }
    }

    private bool _pvpButtonClicked;
    private bool _moonButtonClicked;

    /// <summary>
    /// Hooks the static money and ability events and puts the sign-up button back into its idle
    /// look, with its text shown, the spinner hidden and the button clickable.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        EventManager.MoneyChanged += EventManagerOnMoneyChanged;
        EventManager.SuperAbilityUsed += EventManagerOnSuperAbilityUsed;
        _initDialogButtonText.SetActive(true);
        _initDialogSpinner.gameObject.SetActive(false);
        _initDialogSpinner.DOKill(false);
        _initDialogSpinner.parent.GetComponent<Button>().interactable = true;
        _supersInitialPos = _supers.anchoredPosition.y;
    }

    /// <summary>
    /// EventManager's events are static, so without these removals they would keep calling a
    /// destroyed manager.
    /// </summary>
    private void OnDestroy()
    {
        EventManager.MoneyChanged -= EventManagerOnMoneyChanged;
		EventManager.SuperAbilityUsed -= EventManagerOnSuperAbilityUsed;
    }
    
    private void EventManagerOnSuperAbilityUsed(int i)
	{
        var stat = Game.Storage.SaveData.Statistics;
	    if (stat.TutorialStep != 3) return;
    }

    /// <summary>
    /// Rebuilds the tutorial-dependent layout from the saved step. The checks below add up as the
    /// step grows, so higher steps show everything the lower steps show. Pass init as true on
    /// startup to jump straight to the final state instead of animating.
    /// </summary>
    public void SetTutorialStep(bool init = false)
    {
        // The bar is anchored to the top edge, so a negative anchored y moves it down the screen.
        var bottomBarTransform = (RectTransform) _bottomBar.transform;
        bottomBarTransform.anchorMin = Vector2.up;
        bottomBarTransform.anchorMax = Vector2.one;
        var stat = Game.Storage.SaveData.Statistics;
        // On startup, steps 0 to 3 begin in immersive mode, with the bar pushed below the screen
        // by its own height plus the canvas height.
        if (stat.TutorialStep <= 3)
        {
            if (init)
            {
                Game.Instance.ImmersiveView.SetImmersiveMode(true, true, 1);
                bottomBarTransform.anchoredPosition = (bottomBarTransform.sizeDelta.y + Game.Instance.CanvasHeight) * Vector2.down;
            }
        }
        
        // Hidden by default here; the step checks below turn them back on.
        _immersiveButton.SetActive(false);
        _leftBuildingButton.SetActive(false);
        _rightBuildingButton.SetActive(false);

        BuildingView.LockBuildingChange = true;
        
        // At step 3 this overrides the off-screen position set above for init, which brings the
        // bar in at canvas height below its top anchor.
        if (stat.TutorialStep >= 3)
        {
            var bottom = (RectTransform) _bottomBar.transform;
            bottom.anchoredPosition = Vector2.down * Game.Instance.CanvasHeight;
        }
        // Step 4 is reached when the first building becomes affordable. Building switching is
        // unlocked here, and immersive mode is left only at exactly step 4.
        if (stat.TutorialStep >= 4)
        {
            _leftBuildingButton.SetActive(true);
            _rightBuildingButton.SetActive(true);
            if (stat.TutorialStep == 4)
            {
                Game.Instance.ImmersiveView.SetImmersiveMode(false, false, 1);
            }
            BuildingView.LockBuildingChange = false;
            _smallTutor.SetActive(true);
            _smallTutorText.FinalTerm = "Tutorial/Small/Tap";
            _smallTutorText.OnLocalize(true);
            ((RectTransform) _smallTutor.transform).anchoredPosition = Vector2.up * _supersInitialPos;
            _supers.anchoredPosition = 3 * Vector2.up * _supersInitialPos;
        }
        if (stat.TutorialStep >= 5)
        {
            _immersiveButton.SetActive(true);
            // The hint is retired once the first building is at level 25 or higher, has
            // auto-collect and capital has reached 5M, or once step 6 has been reached.
            if ((Game.Instance.BuildingInfos[0].Level >= 25 &&
                Game.Instance.BuildingInfos[0].Autocollect &&
                Game.Storage.Capital >= CoreExtensions.Num5M) ||
                stat.TutorialStep >= 6)
            {
                _smallTutorStep = SmallTutorStep.None;
                // On startup the hint and bar jump into place. Otherwise the hint slides up for
                // one second and is deactivated when the slide ends, while the bar returns to its
                // original height.
                if (init)
                {
                    _smallTutor.SetActive(false);
                    _supers.anchoredPosition = Vector2.up * _supersInitialPos;
                }
                else
                {
                    ((RectTransform) _smallTutor.transform).DOAnchorPosY(_supersInitialPos * 3, 1f)
                        .OnComplete(() => _smallTutor.SetActive(false));
                    _supers.DOAnchorPosY(_supersInitialPos, 1f);
                }
            }
            else
            {
                _smallTutor.SetActive(true);
                // Shows the first goal that is not yet met, in this order: tap level, building
                // level, auto-collect, prestige. For example, tap level 40 with building level 10
                // picks Building.
                if (Game.Storage.TapLevel < SmallTutorialTapLevel)
                {
                    _smallTutorStep = SmallTutorStep.Tap;
                    _smallTutorText.FinalTerm = "Tutorial/Small/Tap";
                    _smallTutorText.OnLocalize(true);
                }
                else if (Game.Instance.BuildingInfos[0].Level < 25)
                {
                    _smallTutorStep = SmallTutorStep.Building;
                    _smallTutorText.FinalTerm = "Tutorial/Small/Building";
                    _smallTutorText.OnLocalize(true);
                    // When this happens during play, panels close and the hint shakes after half a
                    // second. The task mark then flies from the hint's second child.
                    if (!init)
                    {
                        var smallTutorTransform = (RectTransform) _smallTutor.transform;
                        PanelManager.CloseAll();
                        var seq = DOTween.Sequence();
                        seq.AppendInterval(0.5f);
                        seq.Append(smallTutorTransform.DOShakeAnchorPos(1f, Vector2.right * 120f, 10));
                        seq.AppendCallback(() => Game.Instance.TasksManager.AnimateTaskMark(_smallTutor.transform.GetChild(1).position));
                        seq.Play();
                    }
                }
                else if (!Game.Instance.BuildingInfos[0].Autocollect)
                {
                    _smallTutorStep = SmallTutorStep.AutoCollect;
                    _smallTutorText.FinalTerm = "Tutorial/Small/Autocollect";
                    _smallTutorText.OnLocalize(true);
                    if (!init)
                    {
                        var smallTutorTransform = (RectTransform) _smallTutor.transform;
                        PanelManager.CloseAll();
                        var seq = DOTween.Sequence();
                        seq.AppendInterval(0.5f);
                        seq.Append(smallTutorTransform.DOShakeAnchorPos(1f, Vector2.right * 120f, 10));
                        seq.AppendCallback(() => Game.Instance.TasksManager.AnimateTaskMark(_smallTutor.transform.GetChild(1).position));
                        seq.Play();
                    }
                }
                else
                {
                    // Reached when tap level, building level and auto-collect are all met but
                    // capital is still under 5M.
                    _smallTutorStep = SmallTutorStep.Prestige;
                    _smallTutorText.FinalTerm = "Tutorial/Small/Prestige";
                    _smallTutorText.OnLocalize(true);
                    if (!init)
                    {
                        var smallTutorTransform = (RectTransform) _smallTutor.transform;
                        PanelManager.CloseAll();
                        var seq = DOTween.Sequence();
                        seq.AppendInterval(0.5f);
                        seq.Append(smallTutorTransform.DOShakeAnchorPos(1f, Vector2.right * 120f, 10));
                        seq.AppendCallback(() => Game.Instance.TasksManager.AnimateTaskMark(_smallTutor.transform.GetChild(1).position));
                        seq.Play();
                    }                            
                }
            }
        }
    }

    /// <summary>
    /// The flag is saved before the lesson starts, so the lesson does not repeat even if it is
    /// interrupted.
    /// </summary>
    public void DoMoonRoutine()
    {
        Game.Storage.SaveData.Statistics.TutorialMoon = true;
        Game.Storage.Save(true);
        Game.Instance.MoonButtonNotif.SetActive(false);
        StartCoroutine(StepMoon());
    }
    
    /// <summary>
    /// Flies the moon button, doubled in size, into the message box placeholder. A tap there only
    /// records the tap and closes the box. When the box closes, the button flies back, its normal
    /// handler is switched back on, and the recorded tap is replayed. The box closes by itself
    /// after 10 seconds.
    /// </summary>
    private IEnumerator StepMoon()
    {
        Game.Instance.EventSystem.enabled = true;
        _moonButtonClicked = false;
        _moonButton.gameObject.SetActive(true);
        var buttonPosition = _moonButton.transform.position;
            
        // Lifts the button above the message box. A local copy of the saved state is used, so the
        // shared _rectMeta field is not touched.
        var rectMeta = _moonButton.GetComponent<RectTransform>().Pop(_tutorMessageParent);
        // The shared view field is set back to null when the return flight ends. The timeout
        // checks that field to know whether the box is still open.
        _step1TapUpgradeAfterHandView = MessageBox.Show(MessageBox.ViewType.Tutorial, 
            "Tutorial/Title", "Tutorial/StepMoon/Info", "Tutorial/Ok", null, null, (i) =>
            {
                Game.Instance.EventSystem.enabled = false;
                _moonButton.transform.DOScale(1f, 1f);
                _moonButton.transform.DOMove(buttonPosition, 1f).OnComplete(() =>
                {
                    // Persistent listener 0 must be switched back on before Invoke; otherwise the
                    // replayed click would reach none of the inspector-wired handlers.
                    _moonButton.onClick.SetPersistentListenerState(0, UnityEventCallState.EditorAndRuntime);
                    _moonButton.onClick.RemoveAllListeners();
                    if (_moonButtonClicked)
                    {
                        _moonButton.onClick.Invoke();
                    }
                    _step1TapUpgradeAfterHandView = null;
                    Game.Instance.EventSystem.enabled = true;
                });
                rectMeta.Restore();
            });
        var target = _step1TapUpgradeAfterHandView.transform.FindRecursive("PLACEHOLDER");

        Debug.DrawLine(_moonButton.transform.position, target.position, Color.red, 5);
        
        _moonButton.transform.DOScale(2f, 1f);
        _moonButton.transform.DOMove(target.position, 1f);

        // Switching persistent listener 0 off keeps a tap during the lesson from running the
        // button's normal action before the box closes.
        _moonButton.onClick.SetPersistentListenerState(0, UnityEventCallState.Off);
        _moonButton.onClick.AddListener(() =>
        {
            _moonButtonClicked = true;
            _step1TapUpgradeAfterHandView.Close();
        });

        // After 10 seconds the box is closed if it is still open. RemoveAllListeners clears only
        // runtime listeners, so the persistent handler stays wired.
        yield return new WaitForSeconds(10);
        
        if (_step1TapUpgradeAfterHandView != null)
            _step1TapUpgradeAfterHandView.Close();
        
        _moonButton.onClick.RemoveAllListeners();
    }
        
    /// <summary>
    /// Follows the same flight, replay and timeout pattern as StepMoon, this time for the PvP
    /// button. It also releases _lockTutor when the return flight ends and after the timeout.
    /// </summary>
    private IEnumerator StepPvpMap()
    {
        Game.Instance.EventSystem.enabled = true;
        _pvpButtonClicked = false;
        _pvpButton.gameObject.SetActive(true);
        var buttonPosition = _pvpButton.transform.position;
            
        var rectMeta = _pvpButton.GetComponent<RectTransform>().Pop(_tutorMessageParent);
        _step1TapUpgradeAfterHandView = MessageBox.Show(MessageBox.ViewType.Tutorial, 
            "Tutorial/Title", "Tutorial/StepMap/Info", "Tutorial/Ok", null, null, (i) =>
            {
                Game.Instance.EventSystem.enabled = false;
                _pvpButton.transform.DOScale(1f, 1f);
                _pvpButton.transform.DOMove(buttonPosition, 1f).OnComplete(() =>
                {
                    _pvpButton.onClick.SetPersistentListenerState(0, UnityEventCallState.EditorAndRuntime);
                    _pvpButton.onClick.RemoveAllListeners();
                    if (_pvpButtonClicked)
                    {
                        _pvpButton.onClick.Invoke();
                    }
                    _step1TapUpgradeAfterHandView = null;
                    Game.Instance.EventSystem.enabled = true;
                    _lockTutor = false;
                });
                rectMeta.Restore();
            });
        var target = _step1TapUpgradeAfterHandView.transform.FindRecursive("PLACEHOLDER");

        Debug.DrawLine(_pvpButton.transform.position, target.position, Color.red, 5);
        
        _pvpButton.transform.DOScale(2f, 1f);
        _pvpButton.transform.DOMove(target.position, 1f);

        _pvpButton.onClick.SetPersistentListenerState(0, UnityEventCallState.Off);
        _pvpButton.onClick.AddListener(() =>
        {
            _pvpButtonClicked = true;
            _step1TapUpgradeAfterHandView.Close();
        });

        yield return new WaitForSeconds(10);
        
        if (_step1TapUpgradeAfterHandView != null)
            _step1TapUpgradeAfterHandView.Close();
        
        _pvpButton.onClick.RemoveAllListeners();
        _lockTutor = false;
    }

    /// <summary>
    /// Highlight flash most recently started by the BuyTutor methods; each new flash replaces the
    /// reference.
    /// </summary>
    public static DG.Tweening.Sequence BuyTutorSequence;
    
    /// <summary>
    /// Central trigger that moves the tutorial forward on money changes. Each case checks a
    /// threshold for the current step, advances the counter and starts that step's lesson. The
    /// early returns skip the save at the end, so the data is saved only when this handler gets
    /// past its checks.
    /// </summary>
    private void EventManagerOnMoneyChanged()
    {
        if (BreakTutorial) return;
        var storage = Game.Storage;
        var stat = storage.SaveData.Statistics;
        switch (stat.TutorialStep)
        {
            case 1:
            {
                // Step 1 waits until the player can afford the first tap upgrade.
                if (storage.Balance < storage.RevenuePerClickCost) return;
                stat.TutorialStep = 2;
                // The bar takes no taps while it slides in, so a half-visible button cannot be
                // pressed.
                _bottomBar.blocksRaycasts = false;
                var bottomBarTransform = (RectTransform) _bottomBar.transform;
                DOTween.To(() => bottomBarTransform.anchoredPosition, 
                        c => bottomBarTransform.anchoredPosition = c, Vector2.down * Game.Instance.CanvasHeight, 0.5f)
                    .OnComplete(() =>
                    {
                        _bottomBar.blocksRaycasts = true;
                        SetTutorialStep();
                        // If the tap-upgrade panel is already open, the lesson goes straight to
                        // the upgrade item; otherwise the hand first points at the panel toggle.
                        if (_tapUpgradesButton.isOn)
                        {
                            Step1TapUpgrade1();
                        }
                        else
                        {
                            PanelManager.CloseAll();
                            
                            var view = MessageBox.Show(MessageBox.ViewType.Tutorial, 
                                "Tutorial/Title", "Tutorial/Step1/Info", 
                                "Tutorial/Ok", null, null, null);
                                
                            _rectMeta = (_tapUpgradesButton.transform as RectTransform).Pop();

                            ShowArrow(_tapUpgradesButton, -90);
                            ShowHand(_tapUpgradesButton, () =>
                            {
                                _arrow.gameObject.SetActive(false);
                                _rectMeta.Restore();
                                _rectMeta = null;
                                view.Close(1);
                                // Input stays off until Step1TapUpgrade1Routine turns it back on,
                                // after the panel has finished opening.
                                _bottomBar.blocksRaycasts = false;
                                Step1TapUpgrade1();
                            });
                        }
                    });
                break;
            }
            case 3:
            {
                // Step 3 waits until the first building is affordable. At step 4, SetTutorialStep
                // leaves immersive mode, which starts a view switch; the lesson waits for that
                // switch to finish.
                if (storage.Balance < Game.Instance.BuildingInfos[0].GetBuildingPrice()) return;
                stat.TutorialStep = 4;
                SetTutorialStep();
                // This handler runs once, when the immersive view finishes switching, and then
                // removes itself.
                Action onSwitch = null;
                Game.Instance.ImmersiveView.SwitchFinished += onSwitch = () =>
                {
                    Game.Instance.ImmersiveView.SwitchFinished -= onSwitch;
                    Game.Instance.CurrentBuildingIndex = 0;
                    PanelManager.CloseAll();
                    
                    var view = MessageBox.Show(MessageBox.ViewType.Tutorial, 
                        "Tutorial/Title", "Tutorial/Step3/Info", 
                        "Tutorial/Ok", null, null, null);
                        
                    // The button's parent is lifted above the message, so the whole buy group
                    // stays visible.
                    _rectMeta = (_buyBuildingButton.transform.parent as RectTransform).
                        Pop(_tutorMessageParent);
                        
                    _buyBuildingButton.transform.parent.SetAsFirstSibling();
                    ShowArrow(_buyBuildingButton, 45);
                    ShowHand(_buyBuildingButton, () =>
                    {
                        _arrow.gameObject.SetActive(false);
                        StartCoroutine(EndOfBuyBuildingStep(view));
                    });
                };
                break;
            }
            case 5:
            {
                // Step 5 waits for 5M capital. The step is saved as 6 before the ability lesson
                // starts.
                if (storage.Capital < CoreExtensions.Num5M) return;
                stat.TutorialStep = 6;
                storage.Save();
                BuyAbilityStep1();
                break;
            }
            default:
            {
                // Covers every step other than 1, 3 and 5. Before any restart, the PvP map lesson
                // fires once capital reaches half of the resurrection threshold; for example, a
                // threshold of 1,000,000 gives 500,000. The flag is set before the coroutine
                // starts, so later money events do not start it again.
                if (!stat.TutorialPvpMap && storage.SaveData.Statistics.GameRestartCount < 1)
                {
                    if (storage.Capital < storage.Defaults.ResurrectionCapitalThreshold / 2) return;
                    if (Game.Instance.Boss.Active) return;
                    _lockTutor = true;
                    stat.TutorialPvpMap = true;
                    StartCoroutine(StepPvpMap());
                }
                else if (stat.TutorialStep == 9)
                {
                    if (_lockTutor) return;
                    if (storage.Capital < storage.Defaults.ResurrectionCapitalThreshold) return;
                    if (Game.Instance.Boss.Active) return;
                    if (Application.internetReachability == NetworkReachability.NotReachable) return;
                    
                    stat.TutorialStep = 10;
                    // The step is already 10 at this point, so players who have restarted before
                    // move past the council lesson without seeing it.
                    if (storage.SaveData.Statistics.GameRestartCount > 0) return;
                    if (_coucilButton.isOn)
                    {
                        StartCoroutine(FirstResurrctionStep());
                    }
                    else
                    {
                        PanelManager.CloseAll();
                        var view = MessageBox.Show(MessageBox.ViewType.Tutorial, 
                            "Tutorial/Title", "Tutorial/Step6/Info", 
                            "Tutorial/Ok", null, null, null);

                        _rectMeta = (_coucilButton.transform as RectTransform).Pop();

                        ShowArrow(_coucilButton, -90);
                        ShowHand(_coucilButton, () =>
                        {
                            _arrow.gameObject.SetActive(false);
                            _rectMeta.Restore();
                            _rectMeta = null;
                            view.Close(1);
                            StartCoroutine(FirstResurrctionStep());
                        });
                    }
                }

                break;
            }
        }

        storage.Save(false);
    }

    /// <summary>
    /// Waits, with input off, until the council panel stops animating. It then points the hand at
    /// the resurrection button. The message box's first EventTrigger entry can also close the
    /// lesson, but only after 7 seconds of real time have passed.
    /// </summary>
    private IEnumerator FirstResurrctionStep()
    {
        Game.Instance.EventSystem.enabled = false;
        do
        {
            yield return new WaitForEndOfFrame();
        } while (_councilPanel.IsAnimating);
        yield return new WaitForSeconds(0.15f);
        var view = MessageBox.Show(MessageBox.ViewType.Tutorial, 
            "Tutorial/Title", "Tutorial/Step7/Info",
            "Tutorial/Ok", null, null, null);
        Game.Instance.EventSystem.enabled = true;
        yield return new WaitForSeconds(0.15f);         
        // The button is lifted under the message parent, and it is made the first sibling there so
        // that it is drawn first among them.
        _rectMeta = (_resurrectionButton.transform as RectTransform).Pop(_tutorMessageParent);
        _resurrectionButton.transform.SetAsFirstSibling();
        yield return new WaitForEndOfFrame();
        ShowHand(_resurrectionButton, () =>
        {
            _rectMeta.Restore();
            _rectMeta = null;
            view.Close(1);
            view.GetComponent<EventTrigger>().triggers[0].callback.RemoveAllListeners();
        });
        // For example, if this runs at real time 100, taps on the box before 107 are ignored.
        float timer = Time.realtimeSinceStartup + 7.0f;
        view.GetComponent<EventTrigger>().triggers[0].callback.AddListener(arg0 =>
        {
            if (timer > Time.realtimeSinceStartup)
                return;

            _rectMeta.Restore();
            _rectMeta = null;
            view.Close(1);
            view.GetComponent<EventTrigger>().triggers[0].callback.RemoveAllListeners();
            // The hand goes too, without its action, so a later tap on the button does not run it.
            _tapAction = null;
            HandOnTap();
        });
    }

    /// <summary>
    /// On the break path the lifted element is restored and the box is closed, but the step does
    /// not advance. Otherwise the task mark plays for one second, the lesson closes, the step is
    /// reported to analytics, and step 5 is saved and applied.
    /// </summary>
    private IEnumerator EndOfBuyBuildingStep(MessageBoxView view)
    {
        if (BreakTutorial)
        {
            _rectMeta.Restore();
            _rectMeta = null;
            view.Close(1);
            yield break;
        }
        Game.Instance.TasksManager.AnimateTaskMark(_buyBuildingButton.transform.position);
        yield return new WaitForSeconds(1);
        _rectMeta.Restore();
        _rectMeta = null;
        view.Close(1);
        
        var hash = new Dictionary<string, object>();
        hash.Add("step", "BuyBuilding");
        AppMetrica.Instance.ReportEvent("Tutorial", hash);
        
        Game.Storage.SaveData.Statistics.TutorialStep = 5;
        SetTutorialStep();
        Game.Storage.Save();       
    }

    /// <summary>
    /// If any super ability already has a level, the step jumps to 7. Otherwise the player is given
    /// crystals equal to the level-1 price of ability slot 2, and the lab toggle is highlighted.
    /// Tapping it opens the lab at ability id 2 without the flash, which leads on to
    /// BuyAbilityStep1Routine.
    /// </summary>
    public void BuyAbilityStep1()
    {
        SetTutorialStep();
        bool anyLevel = false;
        for (int i = 0; i < Game.Instance.SuperAbilities.Length; i++)
        {
            var ability = Game.Instance.SuperAbilities[i];
            int id = ability.AbilityId;
            if (Game.Storage.SuperAbilityLevel[id] == 0) continue;

            anyLevel = true;
            break;
        }
        if (anyLevel)
        {
            Game.Storage.SaveData.Statistics.TutorialStep = 7;
            Game.Storage.Save();
            return;
        }

        PanelManager.CloseAll();
        string txt = I2.Loc.LocalizationManager.GetTermTranslation("Tutorial/Step4.1/Info");
        int abilityPrice = BigNumber.FastBigNumber.ToInt32(Game.Instance.SuperAbilities[2].Provider.GetPrice(1));
        // The crystals are added and saved before the message shows, so the stated price matches
        // the grant.
        Game.Storage.Crystals += (uint) abilityPrice;
        Game.Storage.Save();
        var view = MessageBox.Show(MessageBox.ViewType.Tutorial, 
            "Tutorial/Title", string.Format(txt, abilityPrice), 
            "Tutorial/Ok", null, null, null);
        _rectMeta = (_labButton.transform as RectTransform).Pop();
        ShowArrow(_labButton, -90);
        ShowHand(_labButton, () =>
        {
            _arrow.gameObject.SetActive(false);
            _rectMeta.Restore();
            _rectMeta = null;
            view.Close(1);
            _bottomBar.blocksRaycasts = false;
            BuyTutorAbility(2, false);
        });

    }

    /// <summary>
    /// Runs one frame after the lab has scrolled. It points at the Buy button of the card that
    /// BuyTutorAbilityRoutine stored, and it saves step 7 straight away rather than waiting for the
    /// purchase.
    /// </summary>
    private IEnumerator BuyAbilityStep1Routine()
    {
        yield return null;
        var view = MessageBox.Show(MessageBox.ViewType.Tutorial, 
            "Tutorial/Title", "Tutorial/Step4.2/Info", 
            "Tutorial/Ok", null, null, null);
        _rectMeta = _selectedAbilityBuyItem.Pop();
        var button = _selectedAbilityBuyItem.transform.FindChild("[B] Buy").GetComponent<Button>();
        ShowArrow(button, 45);
        ShowHand(button, () =>
        {
            _arrow.gameObject.SetActive(false);
            _rectMeta.Restore();
            _rectMeta = null;
            view.Close(1);
            PanelManager.CloseAll();
        });
        
        Game.Storage.SaveData.Statistics.TutorialStep = 7;
        Game.Storage.Save();
    }

    private void Step1TapUpgrade1()
    {
        StartCoroutine(Step1TapUpgrade1Routine());
    }

    /// <summary>
    /// Waits until the upgrades panel has finished animating, then explains the goal using the
    /// first building's price. The first upgrade item is lifted into the message box, and every
    /// button in that item except Buy is disabled until the hand is tapped.
    /// </summary>
    private IEnumerator Step1TapUpgrade1Routine()
    {
        if (BreakTutorial) yield break;
        yield return new WaitForEndOfFrame();
        var upgradesView = FindObjectOfType<PlayerUpgradesView>();
        var upgradesPanel = upgradesView.GetComponentInParent<Panel>();
        do
        {
            yield return new WaitForEndOfFrame();
        } while (upgradesPanel.IsAnimating);
        yield return new WaitForEndOfFrame();

        _bottomBar.blocksRaycasts = true;
        var txt = I2.Loc.LocalizationManager.GetTermTranslation("Tutorial/Step2/Info");
        var price = Game.Instance.BuildingInfos[0].GetBuildingPrice();
        var view = MessageBox.Show(MessageBox.ViewType.Tutorial, 
            "Tutorial/Title", string.Format(txt, CoreExtensions.MoneyFormat(price, true)), 
            "Tutorial/Ok", null, null, null);
        // Scrolls the upgrade list to the top, so that item 0 is in view.
        upgradesView.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        var item = (RectTransform) upgradesView.transform.GetChild(0);
        _rectMeta = item.Pop((RectTransform) view.transform.GetChild(0));
        item.SetAsFirstSibling();
        var buttons = item.GetComponentsInChildren<Button>(true);
        var buyButton = item.transform.FindChild("[B] Buy").GetComponent<Button>();
        for (int i = 0; i < buttons.Length; i++)
        {
            if (buttons[i] != buyButton) buttons[i].enabled = false;
        }
        ShowArrow(buyButton, 45);
        ShowHand(buyButton, () =>
        {
            // The buttons are turned back on before anything else, so both the break path and the
            // normal path leave the item usable.
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].enabled = true;
            }
            _arrow.gameObject.SetActive(false);
            if (BreakTutorial)
            {
                _rectMeta.Restore();
                _rectMeta = null;
                view.Close(1);
                _tapUpgradesButton.isOn = false;
                Game.Instance.EventSystem.enabled = true;
            }
            else
            {
                StartCoroutine(Step1TapUpgradeAfterHand(item, view));
            }
        });
    }


    private RectTransform _selectedAbilityBuyItem;

    /// <summary>
    /// Finishes the tap-upgrade step, reporting it and saving step 3, then runs the tasks-button
    /// lesson. That lesson uses the same flight, replay and timeout pattern as StepMoon, and it
    /// also switches the panel to its Tasks tab.
    /// </summary>
    private IEnumerator Step1TapUpgradeAfterHand(RectTransform tapUpgrateItem, MessageBoxView boxView)
    {
        Game.Instance.EventSystem.enabled = false;
        Game.Instance.TasksManager.AnimateTaskMark(tapUpgrateItem.GetComponent<PlayerUpgradeItem>().BuyButton.transform.position);
        yield return new WaitForSeconds(1);
        _rectMeta.Restore();
        _rectMeta = null;                        
        boxView.Close(1);
        _tapUpgradesButton.isOn = false;
        
        var hash = new Dictionary<string, object>();
        hash.Add("step", "TapUpgrade");
        AppMetrica.Instance.ReportEvent("Tutorial", hash);                        
        
        Game.Storage.SaveData.Statistics.TutorialStep = 3;
        Game.Storage.Save();
                        
        yield return new WaitForSeconds(0.5f);
        
        Game.Instance.EventSystem.enabled = true;
        _tasksButtonClicked = false;
        var buttonPosition = _tasksButton.transform.position;
        
        var rectMeta = _tasksButton.GetComponent<RectTransform>().Pop(_tutorMessageParent);
        _step1TapUpgradeAfterHandView = MessageBox.Show(MessageBox.ViewType.Tutorial, 
            "Tutorial/Title", "Tutorial/Step2.5/Info", "Tutorial/Ok", null, null, (i) =>
        {
            Game.Instance.EventSystem.enabled = false;
            _tasksButton.transform.DOScale(1f, 1f);
            _tasksButton.transform.DOMove(buttonPosition, 1f).OnComplete(() =>
            {
                _tasksButton.onClick.SetPersistentListenerState(0, UnityEventCallState.EditorAndRuntime);
                _tasksButton.onClick.RemoveAllListeners();
                if (_tasksButtonClicked)
                {
                    _tasksButton.onClick.Invoke();
                    _achievementsTab.SetActive(false);
                    _tasksTab.SetActive(true);
                }

                _step1TapUpgradeAfterHandView = null;
                Game.Instance.EventSystem.enabled = true;
            });
            rectMeta.Restore();
        });
        var target = _step1TapUpgradeAfterHandView.transform.FindRecursive("PLACEHOLDER");

        Debug.DrawLine(_tasksButton.transform.position, target.position, Color.red, 5);
        
        _tasksButton.transform.DOScale(2f, 1f);
        _tasksButton.transform.DOMove(target.position, 1f);

        _tasksButton.onClick.SetPersistentListenerState(0, UnityEventCallState.Off);
        _tasksButton.onClick.AddListener(() =>
        {
            _tasksButtonClicked = true;
            _step1TapUpgradeAfterHandView.Close();
            _achievementsTab.SetActive(false);
            _tasksTab.SetActive(true);
        });

        yield return new WaitForSeconds(10);
        
        if (_step1TapUpgradeAfterHandView != null)
            _step1TapUpgradeAfterHandView.Close();
        
        _tasksButton.onClick.RemoveAllListeners();
    }
    
    /// <summary>
    /// StopAllCoroutines cancels any lesson coroutine this component is running before the crystals
    /// lesson starts.
    /// </summary>
    [ContextMenu("tt")]
    public void TutorialGetCrystalsShop()
    {
        StopAllCoroutines();
        StartCoroutine(TutorialGetCrystalsWaitRoutine());
    }
    
    /// <summary>
    /// Checks every half second until no boss fight and no message is active, then points the hand
    /// at the lab. Tapping it grants CrystalsForTutorial, saves step 8 and continues in the lab.
    /// </summary>
    private IEnumerator TutorialGetCrystalsWaitRoutine()
    {
        do
        {
            yield return new WaitForSeconds(0.5f);
        } while (Game.Instance.Boss.Active || MessageBox.AnyMessageActive);
        PanelManager.CloseAll();
        yield return new WaitForSeconds(0.5f);
        var view = MessageBox.Show(MessageBox.ViewType.Tutorial, "Tutorial/Title",
            string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Tutorial/Step5/Info"), Game.Storage.Defaults.CrystalsForTutorial),
            "Tutorial/Ok", null, null, null);
        _rectMeta = (_labButton.transform as RectTransform).Pop();
        ShowHand(_labButton, () =>
        {
            _rectMeta.Restore();
            _rectMeta = null;
            view.Close(1);
            _bottomBar.blocksRaycasts = false;
            
            Game.Storage.SaveData.Statistics.TutorialStep = 8;
            Game.Storage.Crystals += (uint) Game.Storage.Defaults.CrystalsForTutorial;
            Game.Storage.Save();
            
            StartCoroutine(TutorialGetCrystalsShopRoutine());            
            
        });
    }
    /// <summary>
    /// Waits until the lab panel has finished opening, scrolls the reset item's list to the top and
    /// points at its button. Tapping it closes everything, reports the step and saves step 9.
    /// </summary>
    private IEnumerator TutorialGetCrystalsShopRoutine()
    {
        yield return new WaitForEndOfFrame();
        
        do
        {
            yield return new WaitForEndOfFrame();
        } while (_labPanel.IsAnimating);
        yield return new WaitForEndOfFrame();
        
        _bottomBar.blocksRaycasts = true;

        var view = MessageBox.Show(MessageBox.ViewType.Tutorial, 
            "Tutorial/Title", 
            string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Tutorial/Step5/Info"), Game.Storage.Defaults.CrystalsForTutorial),
            "Tutorial/Ok", null, null, null);
            
        _buyReset.parent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        _rectMeta = _buyReset.Pop();
        
        var button = _buyReset.GetComponentInChildren<Button>();
        ShowHand(button, () =>
        {
            _rectMeta.Restore();
            _rectMeta = null;
            view.Close(1);
            _labButton.isOn = false;
            PanelManager.CloseAll();
            var hash = new Dictionary<string, object>();
            hash.Add("step", "ResetTimers");
            AppMetrica.Instance.ReportEvent("Tutorial", hash);
            
            Game.Storage.SaveData.Statistics.TutorialStep = 9;
            Game.Storage.Save();
        });                
    }

    /// <summary>
    /// Parents the hand to the target so that it follows the target's layout, and stores one
    /// pending target and action. Buttons are hooked through onClick and toggles through
    /// onValueChanged.
    /// </summary>
    private void ShowHand(Selectable target, Action onTap)
    {
        _tap.SetParent(target.transform);
        _tap.localScale = Vector3.one;
        _tap.anchoredPosition = Vector2.zero;
        _tap.gameObject.SetActive(true);
        _tapTarget = target;
        _tapAction = onTap;
        if (target is Button) (target as Button).onClick.AddListener(HandOnTap);
        else if (target is Toggle) (target as Toggle).onValueChanged.AddListener(HandOnTap);
    }
    
    /// <summary>
    /// The offset runs 200 units back along the arrow's own rotated x axis. With an unrotated
    /// parent, -90 degrees places the arrow 200 units above the target, and 45 degrees places it
    /// about 141 units left of and below it.
    /// </summary>
    private void ShowArrow(Selectable target, float angle)
    {
        _arrow.SetParent(target.transform);
        _arrow.localScale = Vector3.one;
        _arrow.localRotation = Quaternion.Euler(0, 0, angle);
        _arrow.anchoredPosition = -_arrow.transform.right * 200f;
        _arrow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Only a toggle turning on counts as the tap, so switching it off leaves the hand pending.
    /// </summary>
    private void HandOnTap(bool isOn)
    {
        if (!isOn) return;
        (_tapTarget as Toggle).onValueChanged.RemoveListener(HandOnTap);
        HandOnTapExecute();
    }
    
    private void HandOnTap()
    {
        (_tapTarget as Button).onClick.RemoveListener(HandOnTap);
        HandOnTapExecute();
    }

    /// <summary>
    /// The hand is reparented to the manager before the action runs. The action is then cleared, so
    /// a repeated trigger runs nothing.
    /// </summary>
    private void HandOnTapExecute()
    {
        _tap.gameObject.SetActive(false);
        _tap.SetParent(transform);
        if (_tapAction != null) _tapAction();
        _tapAction = null;
    }

    private Selectable _tapTarget;
    private Action _tapAction;

    private bool _tasksButtonClicked;
    private MessageBoxView _step1TapUpgradeAfterHandView;
    
    /// <summary>
    /// At step 0 with checkProfile set, the server profile check runs behind a wait panel. A failed
    /// check or an empty profile shows the sign-up dialog; otherwise CheckPermissions runs without
    /// signing up. In every case the layout is applied one frame later.
    /// </summary>
    public void Init(bool checkProfile = true)
    {
        if (Game.Storage.SaveData.Statistics.TutorialStep == 0)
        {
            if (checkProfile)
            {
                PanelManager.WaitPanel(true, null);
                ServerApi.CheckProfile((success, hasData) =>
                {
                    PanelManager.WaitPanel(false, null);
                    if (!success || !hasData)
                        ShowInitialDialog();
                    else
                        CheckPermissions(false);
                });
            }
            else
            {
                ShowInitialDialog();
            }
        }
        else
        {
            _initDialogSpinner2.gameObject.SetActive(false);
            _initDialogSpinner2.DOKill(false);
            _countryDropdown.interactable = true;
        }
        StartCoroutine(WaitAndSetTutorialStep());
    }

    /// <summary>
    /// Fills the dropdown with translated names in sorted order and flags, and preselects the
    /// country for the system language. The dropdown stays locked behind a spinner until the
    /// location lookup replies. FindIndex returns -1 when a code is missing from the list.
    /// </summary>
    public void ShowInitialDialog()
    {
        _initDialogSpinner2.gameObject.SetActive(true);
        _initDialogSpinner2.Spin();
        _countryDropdown.interactable = false;
        _countryDropdown.options.Clear();
        var countries = new List<CounrtyEntry>(_countriesTopGDP.Length);
        for (int i = 0; i < _countriesTopGDP.Length; i++)
        {
            countries.Add(new CounrtyEntry
            {
                Code = _countriesTopGDP[i],
                Name = I2.Loc.LocalizationManager.GetTermTranslation("Countries/" + _countriesTopGDP[i])
            });
        }
        countries.Sort((c1, c2) => string.Compare(c1.Name, c2.Name, StringComparison.Ordinal));
        _countryCodes = new List<string>(countries.Count);
        for (int i = 0; i < countries.Count; i++)
        {
            _countryDropdown.options.Add(new Dropdown.OptionData(countries[i].Name, Resources.Load<Sprite>("FlagsISO/" + countries[i].Code)));
            _countryCodes.Add(countries[i].Code);
        }
        var localeIndex = countries.FindIndex(s => s.Code == LocateUser.BySystemLanguageVal());
        _countryDropdown.value = localeIndex;
        LocateUser.GetCountryCode(this, (b, s) =>
        {
            var countryCode = s;
            // An empty or malformed reply falls back to US; a reply of "de" becomes "DE".
            if (string.IsNullOrEmpty(countryCode) || countryCode.Length != 2)
                countryCode = "US";
            
            countryCode = countryCode.ToUpperInvariant();

            localeIndex = countries.FindIndex(si => si.Code == countryCode);
            _countryDropdown.value = localeIndex;
            _initDialogSpinner2.gameObject.SetActive(false);
            _initDialogSpinner2.DOKill(false);
            _countryDropdown.interactable = true;
        });

        _initDialog.SetActive(true);
    }

    /// <summary>
    /// Waits one frame before applying the layout. A saved step 2, set while the bar slides in,
    /// resumes as step 3, so the tap-upgrade lesson is not shown again after a restart.
    /// </summary>
    private IEnumerator WaitAndSetTutorialStep()
    {
        yield return null;
        if (Game.Storage.SaveData.Statistics.TutorialStep == 2)
        {
            Game.Storage.SaveData.Statistics.TutorialStep = 3;
        }
        SetTutorialStep(true);
    }
    
    /// <summary>
    /// Overload with the input-field signature, for hooking into a UnityEvent; the argument is not
    /// read.
    /// </summary>
    [UsedImplicitly]
    public void SaveName(InputField text)
    {
        SaveName();
    }
    /// <summary>
    /// Shows the spinner and locks the button until the sign-up reply arrives, then applies the
    /// chosen character look.
    /// </summary>
    public void SaveName()
    {
        _initDialogButtonText.SetActive(false);
        _initDialogSpinner.gameObject.SetActive(true);
        _initDialogSpinner.Spin();
        _initDialogSpinner.parent.GetComponent<Button>().interactable = false;

        MainCharacterAnimationController.SetCharacter(_genderAndRace);
        CheckPermissions();
    }

    private void CheckPermissions(bool executeSignUp = true)
    {
        // Sign-up continues whether or not the permission is granted; only the printed line
        // differs.
        if (!UniAndroidPermission.IsPermitted(AndroidPermission.WRITE_EXTERNAL_STORAGE))
        {
            print("WRITE_EXTERNAL_STORAGE: false");
            if (executeSignUp)
                StartCoroutine(DoAfterPermissionsGrandet());
        }
        else
        {
            print("WRITE_EXTERNAL_STORAGE: true");
            if (executeSignUp)
                StartCoroutine(DoAfterPermissionsGrandet());
        }
    }

    /// <summary>
    /// Waits one frame, then reads the selected country, falling back to US when the index is
    /// outside _countryCodes. If the sign-up reply finds the step still at 0, it stores the name,
    /// country and character type and starts step 1. Otherwise it applies the existing step's
    /// layout and leaves immersive mode.
    /// </summary>
    private IEnumerator DoAfterPermissionsGrandet()
    {
        yield return null;
        var index = _countryDropdown.value;
        string code;
        if (index < 0 || index >= _countryCodes.Count || _countryCodes.Count == 0)
        {
            code = "US";
        }
        else
        {
            code = _countryCodes[index];
        }
        ServerApi.SignUp(_nicknameStep0.text, code, (b) =>
        {
            Logger.Info("<color=green>TutorialLevelAfterSignUp: {0}</color>", Game.Storage.SaveData.Statistics.TutorialStep);
            _initDialogButtonText.SetActive(true);
            _initDialogSpinner.gameObject.SetActive(false);
            _initDialogSpinner.DOKill(false);
            _initDialogSpinner.parent.GetComponent<Button>().interactable = true;

            if (Game.Storage.SaveData.Statistics.TutorialStep == 0)
            {
                Game.Storage.SaveData.PlayerName = _nicknameStep0.text;
                Game.Storage.SaveData.CountryCode = code;
                Game.Storage.SaveData.PlayerType = _genderAndRace;
                Game.Storage.SaveData.Statistics.TutorialStep = 1;
            }
            else
            {
                SetTutorialStep();
                Game.Instance.ImmersiveView.SetImmersiveMode(false, false, 1);
            }
            
            Game.Instance.SetFlag();
            Game.Storage.Save();
            Game.UpdateSoundAndMusic();
            _initDialog.SetActive(false);
            
            var hash = new Dictionary<string, object>();
            hash.Add("step", "EnterName");
            AppMetrica.Instance.ReportEvent("Tutorial", hash);
        });
        
        // This delay counts from sending the sign-up, not from its reply.
        yield return new WaitForSeconds(1);
        TapOnScreenController.Animate();
        CoreExtensions.SaveSessionBeginTime();
    }

    [UsedImplicitly]
    public void SetGenderMan(bool toogle)
    {
        // Toggle handlers ignore switch-off events, so the option being switched on decides.
        if (!toogle) return;
        _genderAndRace = Storage.Data.PlayerGenderAndRace.Man;
    }
    
    [UsedImplicitly]
    public void SetGenderWoman(bool toogle)
    {
        if (!toogle) return;
        _genderAndRace = Storage.Data.PlayerGenderAndRace.Woman;
    }

    public void BuyTutorAbility(int id, bool flash = true)
    {
        StartCoroutine(BuyTutorAbilityRoutine(id, flash));
    }
    
    /// <summary>
    /// Closes the panels, opens the lab and waits for it, then scrolls to the card for this
    /// ability. The flash variant highlights the card; the non-flash variant leads on to
    /// BuyAbilityStep1Routine.
    /// </summary>
    private IEnumerator BuyTutorAbilityRoutine(int id, bool flash)
    {
        Game.Instance.EventSystem.enabled = false;
        PanelManager.CloseAll();
        yield return new WaitForSeconds(0.32f);
        _labButton.isOn = true;
        do
        {
            yield return new WaitForEndOfFrame();
        } while (_labPanel.IsAnimating);
        yield return new WaitForSeconds(0.1f);
        
        for (int i = 0; i < Game.Instance.TechCardManager.ItemObjects.Length; i++)
        {
            var instance = Game.Instance.TechCardManager.ItemObjects[i];
            // A card matches when its type value minus 5 equals id; for example, id 2 matches type
            // value 7.
            int abilityId = (int) instance.MetaItem.Type - 5;
            if (abilityId != id) continue;

            var content = instance.transform.parent.GetComponent<RectTransform>();
            _selectedAbilityBuyItem = instance.transform as RectTransform;
            var contentHeight = content.sizeDelta.y;
            var height = ((RectTransform)content.parent).rect.height;
            var abs = Mathf.Abs(instance.GetComponent<RectTransform>().anchoredPosition.y / contentHeight);
            // Scroll target: the item's fraction of the content height times the scrollable range,
            // plus 206. With content 2000, viewport 800 and item y -1000, that is 0.5 × 1200 + 206
            // = 806.
            var pos = abs * (contentHeight - height) + 206;
            content.DOMoveAnchoredY(pos, 1).OnComplete(() =>
            {
                Game.Instance.EventSystem.enabled = true;
                
                if (flash)
                {
                    var image = instance.GetComponent<Image>();
                    BuyTutorSequence = DOTween.Sequence();
                    BuyTutorSequence.Append(image.DOColor(new Color(0.6f, 1f, 0.6f), 0.5f));
                    BuyTutorSequence.Append(image.DOColor(Color.white, 2f));
                    // Fades green and then back to white, three times, and finishes on white.
                    BuyTutorSequence.SetLoops(3, LoopType.Restart);
                    BuyTutorSequence.OnComplete(() => image.color = Color.white);
                }
                else
                {
                    StartCoroutine(BuyAbilityStep1Routine());
                }
            });
            break;
        }
    }

    public void BuyTutorShop()
    {
        StartCoroutine(BuyTutorShopRoutine());
    }

    /// <summary>
    /// Switches from the lab to the shop and scrolls to the shop list's last child, using the same
    /// fraction formula with an offset of 45.
    /// </summary>
    private IEnumerator BuyTutorShopRoutine()
    {
        Game.Instance.EventSystem.enabled = false;
        PanelManager.CloseAll();
        _labButton.group.SetAllTogglesOff();
        do
        {
            yield return new WaitForEndOfFrame();
        } while (_labPanel.IsAnimating);
        yield return new WaitForSeconds(0.1f);
        _shopButton.isOn = true;
        
        do
        {
            yield return new WaitForEndOfFrame();
        } while (_shoPanel.IsAnimating);
        
        
        var child = _shoPanel.GetComponentInChildren<VerticalLayoutGroup>().transform.GetChild(
            _shoPanel.GetComponentInChildren<VerticalLayoutGroup>().transform.childCount - 1
        ) as RectTransform;
        var content = child.parent.GetComponent<RectTransform>();
        
        var contentHeight = content.sizeDelta.y;
        var height = ((RectTransform)content.parent).rect.height;
        var abs = Mathf.Abs(child.anchoredPosition.y / contentHeight);
        var pos = abs * (contentHeight - height) + 45;
        content.DOMoveAnchoredY(pos, 1).OnComplete(() =>
        {
            Game.Instance.EventSystem.enabled = true;
            
            var image = child.GetComponent<Image>();
            BuyTutorSequence = DOTween.Sequence();
            BuyTutorSequence.Append(image.DOColor(new Color(0.6f, 1f, 0.6f), 0.5f));
            BuyTutorSequence.Append(image.DOColor(Color.white, 2f));
            BuyTutorSequence.SetLoops(3, LoopType.Restart);
            BuyTutorSequence.OnComplete(() => image.color = Color.white);            
        });
    }

    [UsedImplicitly]
    public void OnSmallTutorTap()
    {
        switch (_smallTutorStep)
        {
            case SmallTutorStep.Tap:
                BuyTutorUpgrade(false);
                break;
            case SmallTutorStep.AutoCollect:
                BuyTutorUpgrade(true);
                break;
            case SmallTutorStep.Prestige:
                BuyTutorPrestige();
                break;
        }
    }

    public void BuyTutorUpgrade(bool autoCollect)
    {
        StartCoroutine(BuyTutorUpgradeRoutine(autoCollect));
    }

    /// <summary>
    /// Opens the upgrades panel. For auto-collect, the list scrolls to that item using the fraction
    /// formula plus 45; for the tap upgrade, it scrolls to the top. The chosen item then flashes,
    /// and input stays off until the scroll ends.
    /// </summary>
    IEnumerator BuyTutorUpgradeRoutine(bool autoCollect)
    {
        Game.Instance.EventSystem.enabled = false;
        PanelManager.CloseAll();
        _labButton.group.SetAllTogglesOff();
        yield return new WaitForSeconds(0.1f);
        _tapUpgradesButton.isOn = true;
        do
        {
            yield return new WaitForEndOfFrame();
        } while (_upgradesPanel.IsAnimating);

        RectTransform target;
        RectTransform content;
        float pos;
        if (autoCollect)
        {
            var item = Game.Instance.PlayerUpgradesView.GetUpgradeItem(PlayerUpgradesView.MetaItemType.AutoCollect);
            target = item.transform as RectTransform;
            content = target.parent.GetComponent<RectTransform>();
            var contentHeight = content.sizeDelta.y;
            var height = ((RectTransform)content.parent).rect.height;
            var abs = Mathf.Abs(target.anchoredPosition.y / contentHeight);
            pos = abs * (contentHeight - height) + 45;
        }
        else
        {
            var item = Game.Instance.PlayerUpgradesView.GetUpgradeItem(PlayerUpgradesView.MetaItemType.UpgrateTap);
            target = item.transform as RectTransform;
            content = target.parent.GetComponent<RectTransform>();
            pos = 0;
        }
        content.DOMoveAnchoredY(pos, 1).OnComplete(() =>
        {
            Game.Instance.EventSystem.enabled = true;
            
            var image = target.GetComponent<Image>();
            BuyTutorSequence = DOTween.Sequence();
            BuyTutorSequence.Append(image.DOColor(new Color(0.6f, 1f, 0.6f), 0.5f));
            BuyTutorSequence.Append(image.DOColor(Color.white, 2f));
            BuyTutorSequence.SetLoops(3, LoopType.Restart);
            BuyTutorSequence.OnComplete(() => image.color = Color.white);            
        });
    }

    public void BuyTutorPrestige()
    {
        StartCoroutine(BuyTutorPrestigeRoutine());
    }

    /// <summary>
    /// Opens the council panel and shakes the resurrection button. Input comes back when the shake
    /// ends.
    /// </summary>
    IEnumerator BuyTutorPrestigeRoutine()
    {
        Game.Instance.EventSystem.enabled = false;
        PanelManager.CloseAll();
        _labButton.group.SetAllTogglesOff();
        yield return new WaitForSeconds(0.1f);
        _coucilButton.isOn = true;
        do
        {
            yield return new WaitForEndOfFrame();
        } while (_councilPanel.IsAnimating);

        var resurrectionButtonTransform = _resurrectionButton.transform as RectTransform;
        resurrectionButtonTransform.DOShakeAnchorPos(1f, Vector2.right * 120f, 10).OnComplete(
            () => Game.Instance.EventSystem.enabled = true
        );
    }
}
