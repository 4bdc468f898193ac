/*
 * Runs a two-step PvP attack tutorial at tutorial step 10, after at least one game restart. Start
 * waits for the map and shows the first hint with a hand over the attack button. Clicking that
 * button starts a coroutine that waits for the target-select button and shows the second hint. The
 * target-select button needs two clicks within five seconds, after which the step becomes 11 and
 * IsTutorAttackClickedNow is set.
 */
using JetBrains.Annotations;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PvpTutorialManager : MonoBehaviour
{
    public const int BeforeAttackTutorialStep = 10; // Только 10-й шаг туториала пропускается.

    [SerializeField]
    private RectTransform _tap;

    [SerializeField]
    private RectTransform _parent;

    [SerializeField]
    private Button _attackButton;

    [SerializeField]
    private Button _selectTargetButton;

    private RectMeta _rectMeta;

    private MessageBoxView _view;

    private System.Action _tapAction;
    private Selectable _tapTarget;

    public static bool IsTutorAttackClickedNow { get; set; }
    /// <summary>
    /// This is the same condition Start checks before showing anything: step 10 and at least one
    /// restart.
    /// </summary>
    public static bool IsAttackTutorialStep { get { return Game.Storage.SaveData.Statistics.TutorialStep == BeforeAttackTutorialStep && Game.Storage.SaveData.Statistics.GameRestartCount > 0; } }

    private IEnumerator Start()
    {
        IsTutorAttackClickedNow = false;

        // Чтобы ссылки подсоединились.
        // И чтобы игровой туториал успел сделать manually True (если это надо)
        yield return null;

        if (Game.Storage.SaveData.Statistics.GameRestartCount == 0)
        {
            yield break;
        }

        // Только 10-й шаг туториала пропускается.
        if (Game.Storage.SaveData.Statistics.TutorialStep != BeforeAttackTutorialStep)
        {
            yield break;
        }

        // Skips the tutorial when a rival or another player's profile is already chosen, such as
        // OtherRival set by PvpUiBattleItem.Revange.
        if (PvpManager.OtherProfile != null || PvpManager.OtherRival != null)
        {
            yield break;
        }

        do
        {
            yield return null;
        } while (PvpManager.Instance.MapHidden);
        _view = MessageBox.Show(MessageBox.ViewType.Tutorial, "Tutorial/Title", "Tutorial/PvpStep1/Info", "Tutorial/Ok");
        _rectMeta = (_attackButton.transform as RectTransform).Pop(_parent);
        ShowHand(_attackButton, OnAttackClicked);
    }

    private void OnAttackClicked()
    {
        _rectMeta.Restore();
        _rectMeta = null;
        _view.Close(1);
        _view = null;

        StartCoroutine(WaitTargetSelectorPanel());
    }

    /// <summary>
    /// The do-while yields at least one frame, so its ShowHand runs after HandOnTapExecute has
    /// already cleared _tapAction and is not wiped by it.
    /// </summary>
    private IEnumerator WaitTargetSelectorPanel()
    {
        // Waits until the map is visible, the select button is active in the hierarchy, council
        // info exists and is not in voting, and no tournament is running.
        do
        {
            yield return null;
        } while (PvpManager.Instance.MapHidden ||
            !_selectTargetButton.gameObject.activeInHierarchy ||
            ConcilRating.ConcilInfo == null || ConcilRating.ConcilInfo.state == ServerResponseConcilInfoRawData.State.voting ||
            PvpManager.Instance.IsTournament);

        _view = MessageBox.Show(MessageBox.ViewType.Tutorial, "Tutorial/Title", "Tutorial/PvpStep2/Info", "Tutorial/Ok");
        _rectMeta = (_selectTargetButton.transform as RectTransform).Pop(_parent);
        ShowHand(_selectTargetButton, OnTargetSelectClicked, true);
    }

    private void OnTargetSelectClicked()
    {
        _rectMeta.Restore();
        _rectMeta = null;
        _view.Close(1);
        IsTutorAttackClickedNow = true;

        // Moving past step 10 makes IsAttackTutorialStep false, and the next Start exits at the
        // step check.
        Game.Storage.SaveData.Statistics.TutorialStep = 11;
    }

    /// <summary>
    /// Parks the hand image on the target at anchored position zero with unit scale, then
    /// subscribes the matching handler. Each handler unsubscribes itself before running onTap, so a
    /// tap fires the action once.
    /// </summary>
    private void ShowHand(Selectable target, System.Action onTap, bool withConfirm = false)
    {
        _tap.SetParent(target.transform);
        _tap.localScale = Vector3.one;
        _tap.anchoredPosition = Vector2.zero;
        _tap.gameObject.SetActive(true);
        _tapTarget = target;
        _tapAction = onTap;

        if (target is Button)
        {
            if (withConfirm)
            {
                FirstClicked = false;
                (target as Button).onClick.AddListener(HandOnTapWithConfirm);
            }
            else
            {
                (target as Button).onClick.AddListener(HandOnTap);
            }
        }
        else if (target is Toggle)
        {
            (target as Toggle).onValueChanged.AddListener(HandOnTap);
        }
    }

    private void HandOnTap(bool isOn)
    {
        if (!isOn)
        {
            return;
        }
        (_tapTarget as Toggle).onValueChanged.RemoveListener(HandOnTap);
        HandOnTapExecute();
    }

    private void HandOnTap()
    {
        (_tapTarget as Button).onClick.RemoveListener(HandOnTap);
        HandOnTapExecute();
    }

    /// <summary>
    /// The first click only arms FirstClicked, and a second click within five seconds completes the
    /// step. For example, a click at 100 s sets the deadline to 105 s; a click at 103 s proceeds,
    /// but by 106 s Update has reset the flag and the next click arms it again.
    /// </summary>
    private void HandOnTapWithConfirm()
    {
        if (!FirstClicked)
        {
            FirstClicked = true;
            return;
        }

        FirstClicked = false;

        (_tapTarget as Button).onClick.RemoveListener(HandOnTapWithConfirm);
        HandOnTapExecute();
    }

    private void HandOnTapExecute()
    {
        _tap.gameObject.SetActive(false);
        _tap.SetParent(transform);
        if (_tapAction != null)
        {
            _tapAction();
        }
        _tapAction = null;
    }

    private bool _firstClicked;

    private float _firstClickedTimer;

    private bool FirstClicked
    {
        get { return _firstClicked; }
        set
        {
            _firstClicked = value;
            if (value)
            {
                _firstClickedTimer = Time.realtimeSinceStartup + 5;
            }
            else
            {
                _firstClickedTimer = 0;
            }
        }
    }

    /// <summary>
    /// Clears an armed first click once its deadline passes. While unarmed the deadline is 0, so
    /// this only keeps the flag false.
    /// </summary>
    private void Update()
    {
        if (_firstClickedTimer < Time.realtimeSinceStartup)
        {
            FirstClicked = false;
        }
    }
}
