/*
 * Shows one saved profile as a selectable card set against a second profile. Init fills the texts
 * and flag and resets the card to its inactive colour and scale. GetSummary builds a localized
 * line in which each figure is coloured by how it compares with the other profile.
 * OnToogleChanged, called from the toggle, tweens the card between its active and inactive look.
 */
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[UsedImplicitly]
public class ProgressAlertToggleUi : MonoBehaviour {
	[SerializeField] Image _bkg;
	[SerializeField] Toggle _toggle;

	[SerializeField] Color _colorActive;
	[SerializeField] Color _colorInactive;

	[SerializeField] Vector2 _sizeActive;
	[SerializeField] Vector2 _sizeInactive;

	[SerializeField]
	[Header("Drawing elements")]
	Text _text;

	[SerializeField]
	Text _lvl;

	[SerializeField]
	Text _cry;

	[SerializeField]
	Text _power;

	[SerializeField]
	Image _flag;

	/// <summary>
	/// Cached by Transform on first use; the `as` cast gives null when the component is not a
	/// RectTransform.
	/// </summary>
	RectTransform _transform;

	RectTransform Transform {
		get { return _transform != null ? _transform : _transform = transform as RectTransform; }
	}

	/// <summary>
	/// Always starts inactive, whatever the toggle holds. switchOff only stops the background from
	/// taking raycasts and leaves the toggle enabled.
	/// </summary>
	public void Init(Storage.Data data, Storage.Data other, bool switchOff = false) {
		Transform.localScale = _sizeInactive;
		_bkg.color = _colorInactive;
		_bkg.raycastTarget = !switchOff;
		_text.text = GetSummary(data, other);
		SetFlag(_flag, data.CountryCode);
		_lvl.text = data.Statistics.GameRestartCount.ToString("0");
		_cry.text = data.Crystals.MoneyFormat();
		_power.text = data.Power.MoneyFormat();
	}

	void SwitchOff() {
		_toggle.enabled = false;
	}

	/// <summary>
	/// A null or empty code hides the image. Otherwise the sprite is loaded from Resources at
	/// FlagsISO/&lt;code&gt;, and the image is hidden if no sprite exists there.
	/// </summary>
	static void SetFlag(Image flagImage, string countryCode) {
		if (string.IsNullOrEmpty(countryCode)) {
			flagImage.enabled = false;
		}
		else {
			flagImage.sprite = Resources.Load<Sprite>("FlagsISO/" + countryCode);
			flagImage.enabled = flagImage.sprite != null;
		}
	}

	/// <summary>
	/// Each of the six fields gets the first colour string when data is at least other (for
	/// country, when the codes are equal), and the second otherwise. For example, Capital 500
	/// against 300 picks the first. Colour and value alternate as format arguments {0} to {11}.
	/// </summary>
	static string GetSummary(Storage.Data data, Storage.Data other) {
		string clCapital = data.Capital >= other.Capital ? "558B0EFF" : "8B0D0DFF";
		string clBalance = data.Balance >= other.Balance ? "558B0EFF" : "8B0D0DFF";
		string clLvl = data.Statistics.GameRestartCount >= other.Statistics.GameRestartCount ? "558B0EFF" : "8B0D0DFF";
		string clDiam = data.Crystals >= other.Crystals ? "558B0EFF" : "8B0D0DFF";
		string clTechCards = data.AvailableTechCards.Count >= other.AvailableTechCards.Count ? "558B0EFF" : "8B0D0DFF";
		string clCountry = data.CountryCode == other.CountryCode ? "558B0EFF" : "8B0D0DFF";
		return string.Format(LocalizationManager.GetTermTranslation("ProgressAlert/Text"),
			clCapital, data.Capital.MoneyFormat(true),
			clBalance, data.Balance.MoneyFormat(true),
			clLvl, data.Statistics.GameRestartCount,
			clDiam, data.Crystals,
			clTechCards, data.AvailableTechCards.Count,
			clCountry, data.CountryCode
		);
	}

	[UsedImplicitly]
	public void OnToogleChanged(bool val) {
		// Earlier tweens are killed first so rapid toggling never leaves two 0.3 s tweens fighting
		// over the colour or the scale.
		_bkg.DOKill();
		_bkg.DOColor(val ? _colorActive : _colorInactive, 0.3f);
		Transform.DOKill();
		Transform.DOScale(val ? _sizeActive : _sizeInactive, 0.3f);
	}
}
