// Stand-in for I2 Localization (I2.Loc), written from the game's calls.
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	/// <summary>Puts its term's text in the Text on its GameObject (when enabled and when the language changes).</summary>
	public class Localize : MonoBehaviour
	{
		[SerializeField] private string mTerm = "";

		public string Term { get => mTerm; set => mTerm = value; }
		public string FinalTerm { get => mTerm; set => mTerm = value; }

		private void OnEnable() => OnLocalize();

		public void OnLocalize(bool Force = false)
		{
			if (string.IsNullOrEmpty(mTerm)) return;
			var text = GetComponent<Text>();
			if (text != null && LocalizationManager.TryGetTermTranslation(mTerm, out var t)) text.text = t;
		}
	}
}
