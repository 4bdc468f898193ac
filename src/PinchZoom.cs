/*
 * Scales a UI rect with a two-finger pinch and keeps Content sized to match. During a pinch,
 * Update turns off raycasts on Image and CanvasGroup and disables Scroll; a 0.2-second countdown
 * turns them back on after the fingers lift. Pinches are ignored outside the PvP Idle and
 * SelectTarget states and while any panel is visible. Reset and ResetAnimated bring the scale back
 * to 1.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PinchZoom : MonoBehaviour
{
    public Image Image;
    public RectTransform Content;
    public CanvasGroup CanvasGroup;
    public AdvancedScrollRect Scroll;

    public float ZoomSpeed = 0.005f;
    public float MinScale = 1f;
    public float MaxScale = 1.7f;

    private RectTransform _transform;

    private float _resumeCountdown;

    private void Awake()
    {
        _transform = GetComponent<RectTransform>();
    }

    public void Reset()
    {
        _transform.localScale = Vector3.one;
        // After a reset, Content is 20 units smaller than the rect on each axis: a 1000 by 800
        // rect gives 980 by 780.
        Content.sizeDelta = _transform.sizeDelta * _transform.localScale.x - Vector2.one * 20f;
    }

    public void ResetAnimated()
    {
        // SetSpeedBased turns 0.8 into a rate instead of a duration, so a larger zoom takes longer
        // to undo; the update callback resizes Content on every frame of the tween.
        _transform.DOScale(Vector3.one, 0.8f)
            .SetSpeedBased()
            .OnUpdate(() =>
            {
                Content.sizeDelta = _transform.sizeDelta * _transform.localScale.x - Vector2.one * 20f;
            });
    }

    private void Update()
    {
        // Runs once after the countdown ends, then parks _resumeCountdown at -1000 so the switches are not set
        // again each frame.
        if (_resumeCountdown <= 0f && _resumeCountdown > -100f)
        {
            Image.raycastTarget = true;
            CanvasGroup.blocksRaycasts = true;
            Scroll.enabled = true;
            _resumeCountdown = -1000f;
        }
        else if (_resumeCountdown > 0f)
        {
            _resumeCountdown -= Time.deltaTime;
        }
        
        // The countdown above runs before these returns, so the input switches come back even
        // while pinching is blocked.
        if ( PvpManager.Instance.PvpState != PvpManager.State.Idle 
           && PvpManager.Instance.PvpState != PvpManager.State.SelectTarget )
        {
            return;
        }
        
        if (PanelManager.IsAnyVisible)
        {
            return;
        }

        
        if (Input.touchCount == 2)
        {
            // This is reset on every frame with two touches, so it only counts down once the pinch
            // ends.
            _resumeCountdown = 0.2f;
            Image.raycastTarget = false;
            CanvasGroup.blocksRaycasts = false;
            Scroll.StopMovement();
            Scroll.enabled = false;

            var touch1 = Input.GetTouch(0);
            var touch2 = Input.GetTouch(1);
            var previousPosition1 = touch1.position - touch1.deltaPosition;
            var previousPosition2 = touch2.position - touch2.deltaPosition;

            var previousDeltaMagnitude = (previousPosition1 - previousPosition2).magnitude;
            var currentDeltaMagnitude = (touch1.position - touch2.position).magnitude;

            // Positive when the fingers close in, which shrinks the scale.
            var delta = previousDeltaMagnitude - currentDeltaMagnitude;

            var scale = _transform.localScale.x;
            // Fingers moving 100 pixels farther apart with ZoomSpeed 0.005 gives delta -100 and adds
            // 0.5 to the scale, which then clamps to MaxScale.
            scale -= delta * ZoomSpeed;
            
            _transform.localScale = Vector3.one * Mathf.Clamp( scale, MinScale, MaxScale );
            Content.sizeDelta = _transform.sizeDelta * _transform.localScale.x;

            Scroll.ClampScroll();
        }
    }
}
