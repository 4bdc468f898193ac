/*
 * Shows one tech card reward in a short fly-in and fly-out animation. Show fills the texts and
 * icon from Card, so Card must be set first. It then flies the card from the start anchor to the
 * middle anchor over 1 s while scaling it from 0.2 to 1. Hide ends the fly-in early, or flies the
 * card to the end anchor and then disables it and calls the callback given to Show. The state
 * moves End → BeginShow → Stay → EndShow → End, and calls made in the wrong state are ignored.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ChestCardItem : MonoBehaviour, IChestItem
{
    [SerializeField] private Text _title;
    [SerializeField] private Text _bonuses;
    [SerializeField] private Text _status;
    [SerializeField] private Text _description;
    [SerializeField] private Image _icon;
    [SerializeField] private Image _bkg;
    [SerializeField] private Sprite _bkgGold;
    [SerializeField] private Sprite _bkgSimple;

    [SerializeField] private RectTransform _anchorEnd;
    [SerializeField] private RectTransform _anchorStart;
    [SerializeField] private RectTransform _anchorMid;

    private ChestCardItem.States _state = ChestCardItem.States.End;
    private Action _itemHidden;

    public TechCard Card { get; set; }

    public void Show(Action itemHidden)
    {
        // Only a fully hidden card can be shown, so repeated Show calls do not restart the
        // animation.
        if (_state != ChestCardItem.States.End)
            return;

        _state = ChestCardItem.States.BeginShow;

        gameObject.SetActive(true);
        _itemHidden = itemHidden;

        _title.text = I2.Loc.LocalizationManager.GetTermTranslationOrNot(string.Format("Techcards/{0}", Card.ID));
        _bonuses.text = Card.BonusesString;
        _icon.sprite = Card.Icon;
        _description.text = I2.Loc.LocalizationManager.GetTermTranslationOrNot(string.Format("Techcards/{0}/Descr", Card.ID));
        _bkg.sprite = ((!Card.IsGold) ? _bkgSimple : _bkgGold);
        // Level 1 shows the unlocked text; higher levels fill the localized level format with
        // Card.Level.
        if (Card.Level == 1)
        {
            _status.text = I2.Loc.LocalizationManager.GetTermTranslationOrNot("Cards/Chest/Unlocked");
        }
        else
        {
            _status.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("BuildingUpgradeView/Lvl"), Card.Level);
        }
        this._bonuses.SetAlpha(1f);
        this._status.SetAlpha(1f);
        this._title.SetAlpha(1f);
        base.transform.localScale = Vector3.one * 0.2f;
        base.transform.position = this._anchorStart.position;
        base.transform.DOScale(Vector3.one, 1f);
        base.transform.DOMove(this._anchorMid.position, 1f, false).OnComplete(delegate
        {
            this._state = ChestCardItem.States.Stay;
        });
    }

    public void Hide()
    {

        switch (_state)
        {
            case States.BeginShow:
                // Completing the fly-in jumps the card to the middle anchor at full size; a second
                // Hide is then needed to fly it out.
                base.transform.DOKill(true);
                _state = States.Stay;
                break;

            case States.Stay:

                transform.DOScale(Vector3.one * 0.2f, 0.5f);
                transform.DOMove(_anchorEnd.position, 0.5f, false).OnComplete(delegate
                {
                    _state = States.End;
                    gameObject.SetActive(false);
                    _itemHidden();
                });
                // Set before the tween ends so further Hide calls are ignored until the card is
                // hidden.
                _state = States.EndShow;

                break;

            case States.EndShow:
                break;

            case States.End:
                break;
        }
    }

    private enum States
    {
        BeginShow,
        Stay,
        EndShow,
        End
    }
}
