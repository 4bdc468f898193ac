/*
 * Keeps the selected entry of a Dropdown list visible. Start waits a frame, then scrolls so the
 * current value sits near the top of the list. OnUpdateSelected scrolls just enough when the
 * selected item extends past the viewport's top or bottom.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EventSensitiveScrollRect : MonoBehaviour
{
	private ScrollRect sr;

	private static float SCROLL_MARGIN = 0.004f;

	private IEnumerator Start()
	{
		yield return null;
		sr = gameObject.GetComponent<ScrollRect>();
		Dropdown dropdown = GetComponentInParent<Dropdown>();
		int count = dropdown.options.Count;
		int value = dropdown.value;
		// A normalized y of 1 is the top. With 10 options and value 3, the position is 1 - 0.3 -
		// 0.004 = 0.696.
		sr.normalizedPosition = (1f - (float)value / (float)count - SCROLL_MARGIN) * Vector2.up;
	}

	public void OnUpdateSelected(BaseEventData eventData)
	{
		float contentHeight = sr.content.rect.height;
		float viewportHeight = sr.viewport.rect.height;
		float y = eventData.selectedObject.transform.localPosition.y;
		// The item's edges are its local y plus or minus half its height.
		float itemTop = y + eventData.selectedObject.GetComponent<RectTransform>().rect.height / 2f;
		float itemBottom = y - eventData.selectedObject.GetComponent<RectTransform>().rect.height / 2f;
		// viewBottom and viewTop are the bottom and top of the visible window in content-local y, taken
		// from the current normalized position.
		float viewBottom = (contentHeight - viewportHeight) * sr.normalizedPosition.y - contentHeight;
		float viewTop = viewBottom + viewportHeight;
		float targetY;
		// An item past the top is aligned to the view's top, and an item past the bottom to the
		// view's bottom, each with a small margin. An item fully inside leaves the scroll alone.
		if (itemTop > viewTop)
		{
			targetY = itemTop - viewportHeight + eventData.selectedObject.GetComponent<RectTransform>().rect.height * SCROLL_MARGIN;
		}
		else
		{
			if (!(itemBottom < viewBottom))
			{
				return;
			}
			targetY = itemBottom - eventData.selectedObject.GetComponent<RectTransform>().rect.height * SCROLL_MARGIN;
		}
		// Inverts the viewBottom formula. With content 1000, viewport 200 and targetY -600, the
		// result is 400 / 800 = 0.5.
		float normalizedY = (targetY + contentHeight) / (contentHeight - viewportHeight);
		sr.normalizedPosition = new Vector2(0f, Mathf.Clamp01(normalizedY));
	}
}
