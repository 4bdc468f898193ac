/*
 * Shows one day cell of the daily reward grid and lets the current day's cell grant its reward.
 * Init sets the amount, day number and the look for the state. Only the Current state makes the
 * button interactable and starts the frame pulse.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

public class UiDailyRevenueItem : MonoBehaviour
{
    [SerializeField] private Text _count;
    [SerializeField] private Text _day;

    [SerializeField] private Button _button;
    [SerializeField] private Image _frame;

    private int _rewardAmount;
    private int _curDay;

    public void Init(int amount, int day, UiDailyRevenue.State state)
    {
        _curDay = day;
        _rewardAmount = amount;
        _count.text = _rewardAmount.ToString("0");
        _day.text = _curDay.ToString("0");

        switch (state)
        {
            case UiDailyRevenue.State.Taken:
                _button.interactable = false;
                _button.targetGraphic.enabled = true;
                // DOKill with completion true ends any running pulse tween, so a reused cell does
                // not keep fading while its frame is hidden.
                _frame.DOKill(true);
                _frame.enabled = false;
                _day.fontSize = 50;
                break;
            case UiDailyRevenue.State.Current:
                _button.interactable = true;
                _button.targetGraphic.enabled = true;
                _frame.SetAlpha(1);
                // Fades the frame from full alpha to 0.2 over one second and repeats without end,
                // until the frame is killed by a Taken or NotTaken Init.
                _frame.DOFade(0.2f, 1).SetEase(Ease.InOutBounce).SetLoops(-1);
                _frame.enabled = true;
                _day.fontSize = 60;
                break;
            case UiDailyRevenue.State.NotTaken:
                _button.interactable = false;
                _button.targetGraphic.enabled = false;
                _frame.DOKill(true);
                _frame.enabled = false;
                _day.fontSize = 50;
                break;
        }
    }

    [UsedImplicitly]
    public void OnTake()
    {
        // Grants the same reward as the popup's own take button, then closes the parent popup when
        // the animation completes.
        ReferencesHolder.Instance.Crystalls.Animate(_rewardAmount, 
            _button.transform.position, 
            AnimateCrystalls.Type.Crystalls,
            () => { GetComponentInParent<UiDailyRevenue>().gameObject.SetActive(false); });

        Game.Storage.Crystals += (uint) _rewardAmount;
        EventManager.OnCrystalsChanged();
        Game.Storage.Save(false);
        AchievementsManager.Instance.CheckAvailability();
        
        UiDailyRevenue.SaveRevenue();

        // Switching to Taken disables the button and stops the pulse, which prevents a second
        // grant from this cell.
        Init(_rewardAmount, _curDay, UiDailyRevenue.State.Taken);
    }
}
