/*
 * Shows the capital needed to resurrect and enables the button only while Storage.Capital is at or
 * above that threshold.
 */
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

[UsedImplicitly]
public class ResurrectionView : MonoBehaviour {
	[SerializeField]
	Button _button;

	[SerializeField]
	Text _text;

	/// <summary>
	/// OnEnable doubles as the MoneyChanged handler. It stays subscribed from Awake until
	/// OnDestroy, so it runs even while the object is inactive.
	/// </summary>
	void Awake() {
		EventManager.MoneyChanged += OnEnable;
	}

	void OnDestroy() {
		EventManager.MoneyChanged -= OnEnable;
	}

	void OnEnable() {
		var threshold = Threshold();
		_text.text = string.Format(LocalizationManager.GetTermTranslation("Ressurection/Description"), threshold.MoneyFormat(true));
		if (Game.Storage.Capital >= threshold) {
			_button.interactable = true;
		}
		else {
			_button.interactable = false;
		}
	}

	public static BigNumber.FastBigNumber Threshold() {
		return Game.Storage.Defaults.ResurrectionCapitalThreshold;
	}
}
