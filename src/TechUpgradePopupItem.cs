/*
 * Fills one upgrade popup entry from a TechCard and plays its arrow animation. The arrow starts
 * hidden at anchored y -75, then fades in and rises to y 40 over one second.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TechUpgradePopupItem : MonoBehaviour
{
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private Image _arrowImage;
    [SerializeField]
    private Image _goldFrame;
    
    [SerializeField]
    private RectTransform _arrow;

    [SerializeField]
    private Text _lvl;
    
    public void Animate(TechCard card)
    {
        _icon.sprite = card.Icon;
        _goldFrame.enabled = card.IsGold;
        _lvl.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("BuildingUpgradeView/Lvl"), card.Level);
        // The alpha and position are reset before the tweens start, so every call replays the
        // animation from the same start state.
        _arrowImage.SetAlpha(0);
        var pos = _arrow.anchoredPosition;
        pos.y = -75;
        _arrow.anchoredPosition = pos;
        _arrowImage.DOFade(1, 1);
        _arrow.DOAnchorPosY(40, 1);
    }
    
}
