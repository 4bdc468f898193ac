using UnityEngine;

/// <summary>
/// Moves this object to the shared screen center each time it is enabled, then shifts it 150 units
/// down in anchored space.
/// </summary>
public class UiCenterOnScreen : MonoBehaviour
{
    private void OnEnable()
    {
        transform.position = ReferencesHolder.Instance.ScreenCenter;
        var tr = (RectTransform) transform;
        var pos = tr.anchoredPosition;
        pos.y -= 150;
        tr.anchoredPosition = pos;
    }
}
