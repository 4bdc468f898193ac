/*
 * Invokes an Inspector-configured, Button-style event each time the base class reports a release
 * inside this object's rect.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;
public class AdvancedClickTrigger : AdvancedClickBehaviour
{
    [SerializeField]
    private Button.ButtonClickedEvent _onClick = new Button.ButtonClickedEvent();

    public override void OnPointerClick(PointerEventData eventData)
    {
        _onClick.Invoke();
    }
}
