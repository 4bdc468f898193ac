/*
 * Renders one PvP battle as an item and handles its actions. Init picks one of four status layouts
 * (in progress, win, defeat, canceled) and sets colours, height, tap sliders and the collect
 * button. For battles in progress it starts a once-a-second countdown that asks PvpManager to
 * refresh PvP info when time runs out. Collecting sends a take request whose callback pays once
 * per battle id. Revange runs a chain of checks before starting a new attack on the same rival,
 * and tapping opens the rival's profile.
 */
using System;
using System.Collections;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class PvpUiBattleItem : MonoBehaviour
{
    /// <summary>
    /// These are preferred layout heights. HeightBig is used only for defeats, the one state that
    /// can show the revenge button.
    /// </summary>
    private const float HeightSmall = 194;
    
    private const float HeightBig = 257;

    [SerializeField]
    private GameObject _blockWin;

    [SerializeField]
    private GameObject _blockDefeat;

    [SerializeField]
    private GameObject _blockProgress;

    [SerializeField]
    private GameObject _blockCancel;

    [SerializeField]
    private Text _progressTime;

    [SerializeField]
    private Text _winAmount;

    [SerializeField]
    private Text _defeatAmount;

    [SerializeField]
    private Text _cancelAmount;
    [SerializeField]
    private GameObject _winCry;

    [SerializeField]
    private GameObject _winLamps;

    [SerializeField]
    private GameObject _defeatCry;

    [SerializeField]
    private GameObject _defeatLamps;

    [SerializeField]
    private GameObject _cancelCry;

    [SerializeField]
    private GameObject _cancelLamps;

    [SerializeField]
    private Sprite _btnActive;

    [SerializeField]
    private Sprite _btnInactive;

    [SerializeField]
    private Image _btnImage;

    [SerializeField]
    private Slider _slider1;

    [SerializeField]
    private Slider _slider2;

    [SerializeField]
    private Image _flag;

    [SerializeField]
    private Text _name;

    [SerializeField]
    private Button _collectButton;

    [SerializeField]
    private GameObject _revangeButton;

    /// <summary>
    /// When false, defeat items keep the revenge button hidden.
    /// </summary>
    [SerializeField]
    private bool _showRevangeButton = true;

    [SerializeField]
    private LayoutElement _layoutElement;

    [SerializeField]
    private Image _icon;

    [SerializeField]
    private Sprite _iconAttack;

    [SerializeField]
    private Sprite _iconDefense;

    /// <summary>
    /// Background tints: green for wins, red for defeats, and white for in-progress and canceled
    /// items.
    /// </summary>
    private static readonly Color ColorRed = new Color(1, 0.8f, 0.8f, 1);

    private static readonly Color ColorGreen = new Color(0.8f, 1, 0.8f, 1);

    private static readonly Color ColorDefault = Color.white;

    private Image _bkg;

    private ServerResponsePvpInfoRaw.Battle _battle;

    public Button CollectButton { get { return _collectButton; } }

    public void Init(ServerResponsePvpInfoRaw.Battle battle)
    {
        _battle = battle;
        // The background Image is fetched from this GameObject on every Init, so the Image
        // component must be there.
        _bkg = GetComponent<Image>();
        _name.text = battle.rival_name;
        // The flag sprite is loaded from Resources by the rival's country code. Resources.Load
        // returns null when no asset matches.
        _flag.sprite = Resources.Load<Sprite>("FlagsISO/" + battle.rival_country);
        _icon.sprite = battle.type == ServerResponsePvpInfoRaw.BattleType.attack ? _iconAttack : _iconDefense;

        switch (_battle.status)
        {
            case ServerResponsePvpInfoRaw.BattleStatus.in_progress:

                _blockCancel.SetActive(false);
                _blockDefeat.SetActive(false);
                _blockProgress.SetActive(true);
                _blockWin.SetActive(false);
                _bkg.color = ColorDefault;
                _layoutElement.preferredHeight = HeightSmall;
                _revangeButton.gameObject.SetActive(false);
                _slider1.gameObject.SetActive(false);
                _slider2.gameObject.SetActive(false);
                _collectButton.interactable = false;

                // This is the same countdown as UpdateProgressTime, done once here so the text is
                // right before the first coroutine tick. A deadline that has already passed shows
                // zero and triggers a refresh.
                var timeLeft = _battle.DefendUntil - CoreExtensions.UnbiasedNowServer;
                if (timeLeft.TotalSeconds <= 0)
                {
                    timeLeft = TimeSpan.Zero;
                    UpdateBattlesInfo();
                }
                _progressTime.text = timeLeft.ToProgressTime();
                break;

            case ServerResponsePvpInfoRaw.BattleStatus.win:

                _blockCancel.SetActive(false);
                _blockDefeat.SetActive(false);
                _blockProgress.SetActive(false);
                _blockWin.SetActive(true);
                _bkg.color = ColorGreen;
                _layoutElement.preferredHeight = HeightSmall;
                _revangeButton.gameObject.SetActive(false);
                _slider1.gameObject.SetActive(true);
                _slider2.gameObject.SetActive(true);
                // Both sliders share the larger tap count as their maximum, so they compare
                // directly. For example, 40 attack and 25 defense taps give a maximum of 40, with
                // slider1 full and slider2 at 25 of 40.
                _slider1.maxValue = Mathf.Max(_battle.tap_attack, _battle.tap_defense);
                _slider2.maxValue = Mathf.Max(_battle.tap_attack, _battle.tap_defense);
                _slider1.value = _battle.tap_attack;
                _slider2.value = _battle.tap_defense;
                // The item is collectable only while the server has not marked the battle as taken
                // and no reward is recorded locally for its id.
                _collectButton.interactable = 
                    (battle.taken == false) &&
                    !Game.Storage.SaveData.LastRewardedBattleIds.ContainsKey((uint) battle.id);
                _btnImage.sprite = _collectButton.interactable ? _btnActive : _btnInactive;

                if (_battle.type == ServerResponsePvpInfoRaw.BattleType.attack)
                {
                    _winCry.SetActive(false);
                    _winLamps.SetActive(true);
                    // The format "+0" adds a literal plus, so 12 shows as "+12". Attack wins show
                    // power and defense wins show crystals.
                    _winAmount.text = _battle.power.ToString("+0");
                }
                else if (_battle.type == ServerResponsePvpInfoRaw.BattleType.defense)
                {
                    _winCry.SetActive(true);
                    _winLamps.SetActive(false);
                    _winAmount.text = _battle.crystals.ToString("+0");
                }
                break;

            case ServerResponsePvpInfoRaw.BattleStatus.defeat:

                _blockCancel.SetActive(false);
                _blockDefeat.SetActive(true);
                _blockProgress.SetActive(false);
                _blockWin.SetActive(false);
                _bkg.color = ColorRed;
                _layoutElement.preferredHeight = HeightBig;
                _revangeButton.gameObject.SetActive(_showRevangeButton);
                _slider1.gameObject.SetActive(true);
                _slider2.gameObject.SetActive(true);
                _slider1.maxValue = Mathf.Max(_battle.tap_attack, _battle.tap_defense);
                _slider2.maxValue = Mathf.Max(_battle.tap_attack, _battle.tap_defense);
                _slider1.value = _battle.tap_attack;
                _slider2.value = _battle.tap_defense;
                _collectButton.interactable = false;

                if(_battle.type == ServerResponsePvpInfoRaw.BattleType.attack)
                {
                    _defeatCry.SetActive(true);
                    _defeatLamps.SetActive(false);


                    // A lost attack shows the current attack cost, not a value stored in the
                    // battle. The format "-0" prints 50 as "-50".
                    _defeatAmount.text = PvpManager.Instance.AttackCost.ToString("-0");

                }
                else if (_battle.type == ServerResponsePvpInfoRaw.BattleType.defense)
                {
                    _defeatCry.SetActive(false);
                    _defeatLamps.SetActive(true);

                    _defeatAmount.text = _battle.power.ToString("-0");
                }
                break;

            case ServerResponsePvpInfoRaw.BattleStatus.canceled:

                _blockCancel.SetActive(true);
                _blockDefeat.SetActive(false);
                _blockProgress.SetActive(false);
                _blockWin.SetActive(false);
                _bkg.color = ColorDefault;
                _layoutElement.preferredHeight = HeightSmall;
                _revangeButton.gameObject.SetActive(false);
                _collectButton.interactable = false;
                _slider1.gameObject.SetActive(false);
                _slider2.gameObject.SetActive(false);
                break;

            // Any other status, such as overdue, throws, so callers must pass only the four
            // statuses above.
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Init can run again on the same item, as the results panel does on every switch, so an
        // old countdown is stopped before a new one may start.
        StopAllCoroutines();

        if (_battle.status == ServerResponsePvpInfoRaw.BattleStatus.in_progress)
        {
            StartCoroutine(UpdateProgressTime());
        }
    }

    /// <summary>
    /// Loops until Init stops it or the GameObject is deactivated, which ends its coroutines. Once
    /// the deadline has passed, it calls UpdateBattlesInfo on every tick.
    /// </summary>
    private IEnumerator UpdateProgressTime()
    {
        while (true)
        {
            var timeLeft = _battle.DefendUntil - CoreExtensions.UnbiasedNowServer;
            if (timeLeft.TotalSeconds <= 0)
            {
                timeLeft = TimeSpan.Zero;
                UpdateBattlesInfo();
            }
            _progressTime.text = timeLeft.ToProgressTime();
            yield return new WaitForSeconds(1);
        }
    }

    private void UpdateBattlesInfo()
    {
        PvpManager.Instance.UpdatePvpInfo(false, true);
    }

    [UsedImplicitly]
    public void CollectRevenue()
    {
        PanelManager.WaitPanel(true, () => { ServerApi.PvpTake(_battle.id, PvpTakeCallback); });
    }

    /// <summary>
    /// Unlike the results panel callback, nothing is removed here. The button is disabled and the
    /// logs are recounted whether or not the request succeeded.
    /// </summary>
    private void PvpTakeCallback(ServerResponsePvpTakeRaw response)
    {
        PanelManager.WaitPanel(false);

        // A battle already recorded (claimed from its popup or the results panel) is not paid again.
        if (response.success && !Game.Storage.SaveData.LastRewardedBattleIds.ContainsKey((uint) _battle.id))
        {
            PvpManager.PerformRevenue(_battle, _collectButton.transform.position);
        }

        if (response.success)
        {
            // Recording the status under the id is what later blocks a second payment and keeps
            // the collect button inactive on redraw.
            Game.Storage.SaveData.LastRewardedBattleIds[(uint) _battle.id] = _battle.status;
        }
        if(response.data != null)
        {
            Game.Storage.SaveData.Power = (uint)response.data.power;
            Game.Storage.Save();
        }

        PvpManager.Instance.UpdateLogsCount();
        _collectButton.interactable = false;
        _btnImage.sprite = _btnInactive;
    }

    [UsedImplicitly]
    public void Revange()
    {
        // Checks run in order, and each failure shows its message and returns. They cover no
        // restart yet, missing council info or a voting day, a PvP or full ban, too many running
        // attacks, and too few crystals.
        if (Game.Storage.SaveData.Statistics.GameRestartCount == 0)
        {
            InvestorMessageBoxView.SetBonusLevel(1);
            MessageBox.Show(MessageBox.ViewType.Investor, "Map/NeedRessurection/Title", "Map/NeedRessurection/Info", null, null, "Map/Generic/Ok");
            return;
        }

        if (ConcilRating.ConcilInfo == null || ConcilRating.ConcilInfo.state == ServerResponseConcilInfoRawData.State.voting)
        {
            MessageBox.Show(MessageBox.ViewType.Boss, "Map/VotingDay/Title", "Map/VotingDay/Info", null, null, "Map/Generic/Ok");
            return;
        }

        if(Game.Storage.SaveData.BanType == ServerResponse.BanType.ban_pvp ||
            Game.Storage.SaveData.BanType == ServerResponse.BanType.ban_full)
        {
            MessageBox.Show(MessageBox.ViewType.Boss, "Msg/Cheating/Title", "Msg/Cheating/InfoPvp", null, null, "Msg/Cheating/Close");
            return;
        }

        // В этом событии текущее количество атак еще не поменялось, поэтому мы тут ищем количество атак.
        var attackCount = 0;
        for (int i = 0; i < PvpManager.Instance.PvpInfo.battles.Length; i++)
        {
            var battle = PvpManager.Instance.PvpInfo.battles[i];
            if (battle.type != ServerResponsePvpInfoRaw.BattleType.attack)
            {
                continue;
            }
            if (battle.status != ServerResponsePvpInfoRaw.BattleStatus.in_progress)
            {
                continue;
            }
            attackCount++;
        }

        // The limit is max_attacks plus the tech-card bonus. For example, with 3 + 1, four attacks
        // already in progress block another one.
        if (attackCount >= PvpManager.Instance.PvpInfo.max_attacks + TechCardManager.PvpAttacksBonus)
        {
            MessageBox.Show(MessageBox.ViewType.Boss, "Map/AlreadyAttack/Title", "Map/AlreadyAttack/Info", null, null, "Map/AlreadyAttack/OK");
            return;
        }

        // Both remaining branches hide the parent Panel. The low-crystal branch also resets the
        // PvP state to Idle instead of starting an attack.
        if (Game.Storage.Crystals < PvpManager.Instance.AttackCost)
        {
            GetComponentInParent<Panel>().Hide();
            PvpManager.Instance.MessageBox.Init("Map/Revange/Title", "Map/Revange/InfoNoCrystalls", null, null, "Map/Revange/OK", null);
            PvpManager.Instance.PvpState = PvpManager.State.Idle;
        }
        else
        {
            GetComponentInParent<Panel>().Hide();
            // The rival is rebuilt from fields stored on the battle. OtherRival is also what
            // PvpTutorialManager.Start checks to skip its tutorial.
            var rival = new ServerResponsePvpRivalsRaw.Rival
            {
                id = _battle.rival_id,
                country = _battle.rival_country,
                gender = (ServerResponsePvpRivalsRaw.Gender) _battle.rival_gender,
                name = _battle.rival_name,
                power = _battle.rival_power,
                ShieldUntil = _battle.ShieldUntil
            };
            PvpManager.OtherRival = rival;
            PanelManager.CloseAll();

            PvpManager.Instance.StartStart();
        }
        // This is reached after either crystal branch but not after an early return, so the list
        // stays filled when a check fails.
        PvpManager.Instance.AttacksAndDefeatsView.Clear();
    }

    /// <summary>
    /// The profile view is shared by all items and found once. Unity's null check also treats a
    /// destroyed view as null, so the view is looked up again in that case.
    /// </summary>
    private static ProfileView _profileView;

    [UsedImplicitly]
    public void OnTap()
    {
        if (_profileView == null)
        {
            // The search includes inactive children and takes the first ProfileView whose IsOther
            // is set.
            var profileViews = ReferencesHolder.Instance.GetComponentsInChildren<ProfileView>(true);
            for (int i = 0; i < profileViews.Length; i++)
            {
                if (!profileViews[i].IsOther)
                {
                    continue;
                }
                _profileView = profileViews[i];
                break;
            }
        }

        // Items without a rival hash ignore the tap.
        if (!string.IsNullOrEmpty(_battle.rival_hash))
        {
            _profileView.transform.parent.GetComponent<Panel>().Show();
            _profileView.ShowProfileOther(_battle.rival_hash);
        }
    }
}
