using BigNumber;
using UnityEngine;
using UnityEngine.UI;

public class ConcilLawItem : MonoBehaviour
{
	[SerializeField] private Text _liderBonus;
	[SerializeField] private Text _otherBonus;
	[SerializeField] private Text _countText;
	[SerializeField] private Slider _slider;
	
	public void Init(ServerResponseConcilLaw.Version v, int maxVotes)
	{
		_liderBonus.text = v.factor_friends.ToString();
		_otherBonus.text = v.factor_enemies.ToString();
		// Slider shows power as a fraction of maxVotes; with maxVotes 0 the division gives NaN or
		// infinity.
		_slider.value = (float)v.power / (float)maxVotes;
		_countText.text = new FastBigNumber(v.power).MoneyFormat(false);
	}
}
