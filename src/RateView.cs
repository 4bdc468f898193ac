using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class RateView : MonoBehaviour {
	[SerializeField]
	Image[] _stars;

	[SerializeField]
	Sprite _off;

	[SerializeField]
	Sprite _on;

	bool _rated;

	/// <summary>
	/// Each show resets the one-rating lock and the stars, and blocks input to the panel's first
	/// child for two seconds.
	/// </summary>
	void OnEnable() {
		_rated = false;
		for (int i = 0; i < _stars.Length; i++) {
			_stars[i].sprite = _off;
		}
		StopAllCoroutines();
		StartCoroutine(Freeze());
	}

	IEnumerator Freeze() {
		// Needs a Panel parent with at least one child; a CanvasGroup is added if that child has
		// none.
		var firstChild = GetComponentInParent<Panel>().transform.GetChild(0).gameObject;
		var canvasGroup = firstChild.GetComponent<CanvasGroup>();
		if (canvasGroup == null) {
			canvasGroup = firstChild.AddComponent<CanvasGroup>();
		}

		canvasGroup.blocksRaycasts = false;
		yield return new WaitForSeconds(2);
		canvasGroup.blocksRaycasts = true;
	}

	[UsedImplicitly]
	public void SetStars(int rating) {
		// Only the first tap counts; rating must not be above the number of star images.
		if (_rated) return;
		_rated = true;
		//отрисовываем
		for (int i = 0; i < rating; i++) {
			_stars[i].sprite = _on;
		}

		StartCoroutine(Delay(rating));
	}

	[UsedImplicitly]
	public void GoToStore() {
		// Passes 5 so Delay always takes the store branch.
		StartCoroutine(Delay(5));
	}

	IEnumerator Delay(int rating) {
		yield return new WaitForSeconds(1);
		GetComponentInParent<Panel>().Hide();
		//перекидываем в магазин или показываем сообщение
		if (rating >= 4) {
			Application.OpenURL("market://details?id=com.lorlato.tapinc");
		}
		else {
			MessageBox.Show(MessageBox.ViewType.Boss, "Rate/Msg/Title", "Rate/Msg/Info", null, null, "Msg/Boss/Win/Ok");
		}
	}
}
