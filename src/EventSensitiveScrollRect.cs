using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EventSensitiveScrollRect : MonoBehaviour
{
	private ScrollRect sr;

	private static float SCROLL_MARGIN = 0.004f;

	/// <summary>
	/// Waits one frame so the dropdown list is built, then scrolls toward the selected option. For
	/// example, option 2 of 10 gives y = 1 - 0.2 - 0.004 = 0.796.
	/// </summary>
	private IEnumerator Start()
	{
		yield return null;
		sr = gameObject.GetComponent<ScrollRect>();
		Dropdown componentInParent = GetComponentInParent<Dropdown>();
		int count = componentInParent.options.Count;
		int value = componentInParent.value;
		sr.normalizedPosition = (1f - (float)value / (float)count - SCROLL_MARGIN) * Vector2.up;
	}

	public void OnUpdateSelected(BaseEventData eventData)
	{
		float height = sr.content.rect.height;
		float height2 = sr.viewport.rect.height;
		float y = eventData.selectedObject.transform.localPosition.y;
		float num = y + eventData.selectedObject.GetComponent<RectTransform>().rect.height / 2f;
		float num2 = y - eventData.selectedObject.GetComponent<RectTransform>().rect.height / 2f;
		// num3 and num4 are the bottom and top of the visible window in content-local y, taken
		// from the current normalized position.
		float num3 = (height - height2) * sr.normalizedPosition.y - height;
		float num4 = num3 + height2;
		float num5;
		// An item above the window is scrolled so its top edge aligns with the top, plus a small
		// margin. One below aligns its bottom edge. A fully visible item does not scroll.
		if (num > num4)
		{
			num5 = num - height2 + eventData.selectedObject.GetComponent<RectTransform>().rect.height * SCROLL_MARGIN;
		}
		else
		{
			if (!(num2 < num3))
			{
				return;
			}
			num5 = num2 - eventData.selectedObject.GetComponent<RectTransform>().rect.height * SCROLL_MARGIN;
		}
		// Maps the target y back to a 0..1 normalized position. This divides by zero when content
		// is no taller than the viewport.
		float num6 = (num5 + height) / (height - height2);
		sr.normalizedPosition = new Vector2(0f, Mathf.Clamp01(num6));
	}
}
