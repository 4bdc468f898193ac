/*
 * Draws and toggles the sound, music, notification and investor flags held in
 * Game.Storage.SaveData. Each button flips one flag, saves, and calls OnEnable again to redraw.
 * OnEnable also reruns on every language change, shows the social buttons, and writes a version
 * string.
 */
using System.IO;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : MonoBehaviour {
	[SerializeField] Image _soundImg;
	[SerializeField] Image _musicImg;
	[SerializeField] Image _notifOffImg;
	[SerializeField] Image _investorOffImg;
	[SerializeField] Text _soundText;
	[SerializeField] Text _musicText;
	[SerializeField] Text _notiftext;
	[SerializeField] Text _investorText;
	[SerializeField] Text _version;
	[SerializeField] GameObject _vk;
	[SerializeField] GameObject _fb;

	/// <summary>
	/// Read through on every access, so it always reflects the storage's current data object.
	/// </summary>
	Storage.Data SaveData {
		get { return Game.Storage.SaveData; }
	}

	static void Save() {
		Game.Storage.Save(false);
	}

	/// <summary>
	/// OnEnable is subscribed so every label is retranslated when the language changes. The
	/// subscription lasts from Awake to OnDestroy.
	/// </summary>
	void Awake() {
		LocalizationManager.OnLocalizeEvent += OnEnable;
	}

	void OnDestroy() {
		LocalizationManager.OnLocalizeEvent -= OnEnable;
	}

	void OnEnable() {
		var soundMuted = SaveData.IsSoundMuted;
		// The image is shown when the flag is on, marking the muted or disabled state. The text
		// term is picked to match.
		_soundImg.enabled = soundMuted;
		_soundText.text = LocalizationManager.GetTermTranslation(soundMuted ? "Settings/SoundOff" : "Settings/SoundOn");

		var musicMuted = SaveData.IsMusicMuted;
		_musicImg.enabled = musicMuted;
		_musicText.text = LocalizationManager.GetTermTranslation(musicMuted ? "Settings/MusicOff" : "Settings/MusicOn");

		var notifDisabled = SaveData.IsNotifDisabled;
		_notifOffImg.enabled = notifDisabled;
		_notiftext.text = LocalizationManager.GetTermTranslation(notifDisabled ? "Settings/NotificationsOff" : "Settings/NotificationsOn");

		var investorDisabled = SaveData.IsInvestorDisabled;
		_investorOffImg.enabled = investorDisabled;
		_investorText.text = LocalizationManager.GetTermTranslation(investorDisabled ? "Settings/InvestorOff" : "Settings/InvestorOn");

		_vk.SetActive(SocialLink._vkButton);
		_fb.SetActive(SocialLink._fbButton);

		// Runs on every redraw, and this is how a sound or music toggle takes effect.
		Game.UpdateSoundAndMusic();
		// For example, "Ver.: 1.2_i" on iPhone, with "_a" on every other platform.
		_version.text = string.Format("Ver.: {0}_{1}", Application.version, Application.platform == RuntimePlatform.IPhonePlayer ? "i" : "a");
		var path = Path.Combine(Application.persistentDataPath, "math.zip");
		if (File.Exists(path)) {
			// When math.zip exists, the companion file at that path plus "t" is read and appended
			// after "; MVer.: ".
			var mathVersion = File.ReadAllText(path + "t");
			_version.text += string.Format("; MVer.: {0}", mathVersion);
		}
	}

	[UsedImplicitly] //From UI
	public void SoundPressed() {
		// The order is flip, persist, then redraw the labels and reapply audio.
		SaveData.IsSoundMuted = !SaveData.IsSoundMuted;
		Save();
		OnEnable();
	}

	[UsedImplicitly] //From UI
	public void MusicPressed() {
		SaveData.IsMusicMuted = !SaveData.IsMusicMuted;
		Save();
		OnEnable();
	}

	[UsedImplicitly] //From UI
	public void NotifPressed() {
		SaveData.IsNotifDisabled = !SaveData.IsNotifDisabled;
		Save();
		OnEnable();
	}

	[UsedImplicitly] //From UI
	public void InvestorPressed() {
		SaveData.IsInvestorDisabled = !SaveData.IsInvestorDisabled;
		Save();
		OnEnable();
	}

	[UsedImplicitly]
	public void FB() {
		// Starts a login through the SocialLink found in the scene, then closes the enclosing
		// Panel.
		var socialLink = FindObjectOfType<SocialLink>();
		socialLink.Login();
		GetComponentInParent<Panel>().Hide();
	}
	
	[UsedImplicitly]
	public void VK() {
		FindObjectOfType<LoginController>().LoginToVK();
		GetComponentInParent<Panel>().Hide();
	}

	[UsedImplicitly]
	public void DeleteProfile() {
		MessageBox.Show(MessageBox.ViewType.Secretary, "Statistics/DelProfile/Title", "Statistics/DelProfile/Info", "Statistics/DelProfile/No", "Statistics/DelProfile/Yes", null,
			btn => {
				// Only the answer with index 2 resets the storage statistics. Any other answer, or
				// closing the box, does nothing.
				if (btn != 2) return;
				Cheats.ResetStorageStat();
			});
	}
}
