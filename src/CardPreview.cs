/*
 * Shows an enlarged card popup that grows out of a source transform and shrinks back into it. Show
 * fills every text and image from a TechCard, either at its current level or, when nextLevel is
 * set, at the level a purchase would reach. It then tweens the first child from the source
 * position and 0.2 scale to its resting position. Close reverses the tween and deactivates the
 * object, and the shared _animating flag keeps Close from acting until the opening scale tween
 * ends.
 */
using DG.Tweening;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class CardPreview : MonoBehaviour
{
    [SerializeField]
    private Text _title;
    [SerializeField]
    private Text _bonuses;
    [SerializeField]
    private Text _description;
    [SerializeField]
    private Text _lvl;
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private Image _goldFrame;
    [SerializeField]
    private Image _bkg;
    [SerializeField]
    private GameObject _lock;
    [SerializeField]
    private Sprite _bkgSimple;
    [SerializeField]
    private Sprite _bkgGold;
    [SerializeField]
    private Material _grayscale;
    /// <summary>
    /// Tint for inactive cards, applied together with the grayscale material.
    /// </summary>
    private readonly Color _darkGray = new Color(0.5f, 0.5f, 0.5f, 1f);

    private Transform _transform;
    /// <summary>
    /// Source of the current opening tween; Close flies back to its position as it is at close
    /// time.
    /// </summary>
    private Transform _targetTransform;
    /// <summary>
    /// Resting position of the animated child, captured once on the first Show.
    /// </summary>
    private Vector3 _initPos;
    /// <summary>
    /// Set at the start of Show and cleared when its scale tween completes; Close returns early
    /// while it is set.
    /// </summary>
    private bool _animating;

    public void Show(TechCard card, Transform animationFrom, bool nextLevel = false)
    {
        // The first call caches child 0 and its position before any tween moves it, so later calls
        // reuse that resting point.
        if (_transform == null)
        {
            _transform = transform.GetChild(0);
            _initPos = _transform.position;
        }
        _targetTransform = animationFrom;

        _bkg.sprite = card.IsGold ? _bkgGold : _bkgSimple;
        // && binds before ||, so the lock shows when the card is inactive, or when it is
        // unavailable and the current level is shown; a next-level preview of an active but
        // unavailable card stays unlocked.
        _lock.SetActive(!card.Available && !nextLevel || !card.IsActive);
        _icon.sprite = card.Icon;

        _icon.material = card.IsActive ? null : _grayscale;
        _icon.color = card.IsActive ? Color.white : _darkGray;

        // The localized format takes the level as its only argument; a next-level preview of a
        // level 2 card shows 3.
        _lvl.text = string.Format(
            LocalizationManager.GetTermTranslation("BuildingUpgradeView/Lvl"), 
            nextLevel ? card.Level + 1 : card.Level);

        _bonuses.text = nextLevel ? card.NextBonusesString : card.BonusesString;
        // Description and title terms are keyed by the card ID.
        _description.text = LocalizationManager.GetTermTranslationOrNot(string.Format("Techcards/{0}/Descr", card.ID));
        _title.text = LocalizationManager.GetTermTranslationOrNot(string.Format("Techcards/{0}", card.ID));

        // Starts from 0.2 scale at the source position and eases out to full size over 0.5 s;
        // Close is ignored until the scale tween completes. A close still running is stopped.
        _transform.DOKill();
        _animating = true;
        _transform.localScale = Vector3.one * 0.2f;
        _transform.position = _targetTransform.position;
        _transform
            .DOMove(_initPos, 0.5f)
            .SetEase(Ease.OutBack);
        _transform
            .DOScale(Vector3.one, 0.5f)
            .SetEase(Ease.OutBack)
            .OnComplete(() => _animating = false);
        // Activation comes after the tweens are set up, so the first frame drawn already has the
        // small scale at the source position.
        gameObject.SetActive(true);
    }

    [UsedImplicitly]
    public void Close()
    {
        if (_animating) return;
        // Closing runs linearly in half the opening time, 0.25 s, and deactivates the preview only
        // when the scale tween finishes.
        _transform
            .DOMove(_targetTransform.position, 0.25f)
            .SetEase(Ease.Linear);
        _transform
            .DOScale(Vector3.one * 0.2f, 0.25f)
            .SetEase(Ease.Linear)
            .OnComplete(() => gameObject.SetActive(false));
    }
}
