/*
 * Turns a pointer release into a click only when the release point still lies inside this object's
 * own RectTransform; subclasses supply the click action by implementing OnPointerClick.
 */
using UnityEngine.EventSystems;
using UnityEngine;
public abstract class AdvancedClickBehaviour : MonoBehaviour, IPointerUpHandler
{
    private RectTransform _selfRect;

    private RectTransform SelfRect
    {
        get
        {
            if(_selfRect == null)
            {
                _selfRect = this.GetComponent<RectTransform>();
            }
            return _selfRect;
        }
    }

    public abstract void OnPointerClick(PointerEventData eventData);

    public void OnPointerUp(PointerEventData eventData)
    {
        // The two-argument check passes no camera, so screen points are matched the way a Screen
        // Space - Overlay canvas maps them.
        if(RectTransformUtility.RectangleContainsScreenPoint(SelfRect, eventData.position))
        {
            this.OnPointerClick(eventData);
        }
    }
}
