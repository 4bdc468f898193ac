/*
 * Fills one daily top row with the rank, a flag from Resources/FlagsISO, the player name and the
 * formatted power.
 */
using BigNumber;
using UnityEngine;
using UnityEngine.UI;

public class DailyTopUserItem : MonoBehaviour
{
	[SerializeField]
	private Text _num;

	[SerializeField]
	private Text _name;

	[SerializeField]
	private Text _power;

	[SerializeField]
	private RectTransform _fill;

	[SerializeField]
	private Image _flag;

	/// <summary>
	/// -1 means the fill width has not been recorded; the first Init with a fill stores its
	/// original width.
	/// </summary>
	private float _initSliderWidth = -1f;

	public void Init(string name, string country, FastBigNumber power, int rank, int maxPower)
	{
		if (_initSliderWidth < 0f && _fill != null)
		{
			_initSliderWidth = _fill.rect.width;
		}
		// A non-positive rank leaves the rank text unchanged.
		if (rank > 0 && _num != null)
		{
			_num.text = rank.ToString();
		}
		_flag.sprite = Resources.Load<Sprite>("FlagsISO/" + country);
		_name.text = name;
		_power.text = (CoreExtensions.MoneyFormat(power, false));
	}
}
