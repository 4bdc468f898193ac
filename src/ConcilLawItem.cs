/*
 * Fills one law row with its friend and enemy factors and its formatted power. The slider is set
 * to that power's share of maxVotes; 250 of 1000 gives 0.25.
 */
using BigNumber;
using UnityEngine;
using UnityEngine.UI;

public class ConcilLawItem : MonoBehaviour
{
	[SerializeField] private Text _liderBonus;
	[SerializeField] private Text _otherBonus;
	[SerializeField] private Text _countText;
	[SerializeField] private Slider _slider;
	
	public void Init(ServerResponseConcilLaw.Version version, int maxVotes)
	{
		_liderBonus.text = version.factor_friends.ToString();
		_otherBonus.text = version.factor_enemies.ToString();
		_slider.value = (float)version.power / (float)maxVotes;
		_countText.text = new FastBigNumber(version.power).MoneyFormat(false);
	}
}
