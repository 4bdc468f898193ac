/*
 * On each enable, places the object at the shared screen center and then 150 units below it in
 * anchored space.
 */
using UnityEngine;

public class UiCenterOnScreen : MonoBehaviour
{
    private void OnEnable()
    {
        transform.position = ReferencesHolder.Instance.ScreenCenter;
        var rect = (RectTransform) transform;
        var pos = rect.anchoredPosition;
        pos.y -= 150;
        rect.anchoredPosition = pos;
    }
}
