/*
 * Renders one player row in a country's top list. Init shows rank, name and power, and loads a
 * flag sprite from Resources by ISO code when one is given. It sizes the bar against the top
 * entry's power using the same shrink-by-offset math as the rating rows.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ConcilRatingTopItem : MonoBehaviour
{
    [SerializeField] private Text _num;
    [SerializeField] private Text _name;
    [SerializeField] private Text _power;
    [SerializeField] private RectTransform _fill;
    [SerializeField] private Image _flag;

    /// <summary>
    /// Full bar width, captured on the first Init before any resize; -1 means it has not been
    /// captured yet.
    /// </summary>
    private float _initSliderWidth = -1;

    /// <summary>
    /// A negative rank hides the rank; a null or empty isoCode hides the flag; maxPower 0 skips the
    /// bar.
    /// </summary>
    public void Init(string name, int power, int rank, int maxPower, string isoCode)
    {
        if (_initSliderWidth < 0 && _fill != null)
        {
            _initSliderWidth = _fill.rect.width;
        }

        if (rank > 0 && _num != null)
        {
            _num.text = rank.ToString();
        }

        _name.text = name;
        _power.text = (new BigNumber.FastBigNumber(power)).MoneyFormat(false);
        if (!string.IsNullOrEmpty(isoCode))
        {
            _flag.enabled = true;
            _flag.sprite = Resources.Load<Sprite>("FlagsISO/" + isoCode);
        }
        else
        {
            _flag.enabled = false;
        }

        if (maxPower > 0)
        {
            // Example: full width 500, maxPower 100 and power 80 give an offset of -100. The bar
            // loses 100 of width and shifts by -50.
            float widthPerPower = _initSliderWidth / maxPower;
            float anchorOffset = -(maxPower - power) * widthPerPower;
            _fill.sizeDelta = Vector2.right * anchorOffset;
            _fill.anchoredPosition = Vector2.right * (anchorOffset / 2f);
        }
    }
}
