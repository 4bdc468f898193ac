/*
 * Singleton popup that lists one item per tech card and closes itself three seconds after the
 * latest Show.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TechUpgradePopup : MonoBehaviour
{

	[SerializeField] private TechUpgradePopupItem _template;

	private static TechUpgradePopup _instance;

	public static TechUpgradePopup Instance
	{
		get
		{
			if (_instance == null)
			{
				// Includes inactive objects, because Awake, which sets the instance, does not run
				// while the popup is inactive.
				_instance = ReferencesHolder.Instance.GetComponentInChildren<TechUpgradePopup>(true);
			}
			return _instance;
		}
		private set { _instance = value; }
	}

	private List<GameObject> _items = new List<GameObject>();

	private void Awake()
	{
		Instance = this;
	}

	public void Show(TechCard[] cards)
	{
		// A null or empty array leaves the popup as it is.
		if (cards == null || cards.Length == 0)
		{
			return;
		}
		gameObject.SetActive(true);
		// Removes items left from an earlier Show.
		Clear();
		for (var i = 0; i < cards.Length; i++)
		{
			var go = Instantiate(_template.gameObject);
			go.transform.SetParent(transform);
			go.transform.localScale = Vector3.one;
			go.transform.SetAsLastSibling();
			go.SetActive(true);
			go.GetComponent<TechUpgradePopupItem>().Animate(cards[i]);
			_items.Add(go);
		}
		// A close still pending from an earlier Show is dropped, so the new items stay their full
		// 3 seconds.
		StopAllCoroutines();
		StartCoroutine(Close());
	}

	private IEnumerator Close()
	{
		yield return new WaitForSeconds(3);
		Clear();
		gameObject.SetActive(false);
	}

	private void Clear()
	{
		// Destroy is deferred, so the list is cleared in full afterwards.
		for (var i = _items.Count - 1; i >= 0; i--)
		{
			Destroy(_items[i]);
		}
		_items.Clear();
	}
}
