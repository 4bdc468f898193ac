/*
 * Displays one achievement row: the description with progress, the reward, stars, icon and claim
 * button. It redraws on Redraw, on enable, and every 0.75 s while an achievement is set. OnBuy,
 * bound from the UI, plays the crystal animation for the reward, advances the achievement and asks
 * the list view to re-sort.
 */
using System;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class AchievementsViewItem : MonoBehaviour
{
    [SerializeField]
    private Text _description;
    [SerializeField]
    private Text _revenue;
    [SerializeField]
    private Button _getButton;
    [SerializeField]
    private Image[] _stars;
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private GameObject _ready;
    private Achievement _achievement;
    private float _sinceRedraw;

    public void Redraw(Achievement achievement)
    {
        _achievement = achievement;
        InternalRedraw();
    }

    private void OnEnable()
    {
        InternalRedraw();
    }

    private void Update()
    {
        if (_achievement == null)
        {
            return;
        }
        _sinceRedraw += Time.deltaTime;
        // Throttles redraws to one per 0.75 s of accumulated frame time.
        if (_sinceRedraw < 0.75f)
        {
            return;
        }
        _sinceRedraw = 0;
        InternalRedraw();
    }

    private void InternalRedraw()
    {
        // Capital and BuildingRPS use big-number values shown in money format; all other types use
        // ints. Progress is clamped to the target, so 150 against a target of 100 displays as 100.
        if (_achievement.AchievementType == Achievement.Type.BuildingRPS || _achievement.AchievementType == Achievement.Type.Capital)
        {
            var progress = _achievement.CurrentValueBig;
            if (progress > _achievement.TargetValueBig)
            {
                progress = _achievement.TargetValueBig;
            }
            _description.text = string.Format(LocalizationManager.GetTermTranslation(_achievement.Text) , progress.MoneyFormat(false), _achievement.TargetValueBig.MoneyFormat(false));
        }
        else
        {
            int progress = Mathf.Min(_achievement.CurrentValueInt, _achievement.TargetValueInt);
            _description.text = string.Format(LocalizationManager.GetTermTranslation(_achievement.Text), progress, _achievement.TargetValueInt);
        }

        int revenue = _achievement.Revenue;
        _revenue.text = revenue.ToString();
        // A negative revenue marks the achievement as finished: the claim button is hidden and the
        // ready marker is shown. A revenue of zero keeps the button visible, though OnBuy ignores
        // it.
        _getButton.gameObject.SetActive(revenue >= 0);
        _getButton.interactable = _achievement.IsNextAvailable();
        _ready.SetActive(revenue < 0);
        int stars = _achievement.Stars;
        for (int i = 0; i < _stars.Length; i++)
        {
            _stars[i].enabled = stars > i;
        }
        _icon.sprite = _achievement.Icon;
    }

    [UsedImplicitly]
    public void OnBuy()
    {
        // Nothing happens unless a next step is available and its reward is positive.
        if (_achievement.IsNextAvailable() == false || _achievement.Revenue <= 0)
        {
            return;
        }

        ReferencesHolder.Instance.Crystalls.Animate(_achievement.Revenue, _getButton.transform.position, AnimateCrystalls.Type.Crystalls, null);
        _achievement.BuyNext();
        Redraw(_achievement);
        ReferencesHolder.Instance.AchievementsView.ReArrange(false);
    }
}
