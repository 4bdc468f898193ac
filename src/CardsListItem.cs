/*
 * One cell of the card list: Init shows a card's icon, gold frame and level, dimmed by state, and
 * a click opens the shared CardPreview from this cell at the card's current level.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class CardsListItem : MonoBehaviour
{
    [SerializeField]
    private CardPreview _cardPreview;
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private Image _goldFrame;
    [SerializeField]
    private Text _lvl;
    [SerializeField]
    private GameObject _lvlGo;
    [SerializeField]
    private Button _button;
    [SerializeField]
    private Material _grayscale;

    private TechCard _card;
    private readonly Color _gray = new Color(.78f, .78f, .78f, .5f);
    private readonly Color _darkGray = new Color(0.5f, 0.5f, 0.5f, 1f);

    public void Init(TechCard card)
    {
        _card = card;
        _button.interactable = true;
        // Active and available cards are drawn plain, active but unavailable ones in
        // half-transparent light gray, and inactive ones in dark gray through the grayscale
        // material.
        if (card.IsActive)
        {
            _icon.color = card.Available ? Color.white : _gray;
            _icon.material = null;
        }
        else
        {
            _icon.color = _darkGray;
            _icon.material = _grayscale;
        }
   
        _goldFrame.enabled = card.IsGold;
        _icon.sprite = card.Icon;
        _lvl.text = string.Format(
            I2.Loc.LocalizationManager.GetTermTranslation("BuildingUpgradeView/Lvl"),
            card.Level);
        // The level badge is hidden for level 0 cards.
        _lvlGo.SetActive(card.Level > 0);
    }

    [UsedImplicitly]
    public void OnClicked()
    {
        _cardPreview.Show(_card, transform);
    }
}
