/*
 * Toggle that switches only when the pointer is released inside its own rect, with Unity's regular
 * click callback turned into a no-op. Unlike AdvancedButton, it tests the release against the
 * canvas camera for both Screen Space - Camera and World Space canvases, and with no camera on an
 * overlay. The RectTransform and the parent Canvas are looked up on first use and cached.
 */
using UnityEngine.EventSystems;
using UnityEngine;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class AdvancedToggle : Toggle
    {
        private RectTransform _selfRect;

        private RectTransform SelfRect
        {
            get
            {
                if(_selfRect == null)
                {
                    // Unity's overloaded null check also triggers a fresh lookup if the cached
                    // component has been destroyed.
                    _selfRect = this.GetComponent<RectTransform>();
                }
                return _selfRect;
            }
        }

        private Canvas _canvas;

        private Canvas Canvas
        {
            get
            {
                if(_canvas == null)
                {
                    _canvas = this.GetComponentInParent<Canvas>();
                }
                return _canvas;
            }
        }

        /// <summary>
        /// Screen Space - Camera and World Space canvases test with their camera. An overlay passes
        /// null.
        /// </summary>
        private Camera Camera
        {
            get
            {
                // If worldCamera is unset on a non-overlay canvas, null comes back and OnPointerUp
                // takes the no-camera branch.
                if(this.Canvas.renderMode != RenderMode.ScreenSpaceOverlay)
                {
                    return this.Canvas.worldCamera;
                }
                return null;
            }
        }

        /// <summary>
        /// Left empty so that Toggle's own click can't flip isOn a second time; OnPointerUp calls
        /// base.OnPointerClick after the rect test.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
            // Do nothing onPointerClick!
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            // Running base.OnPointerUp first clears the pressed state before the toggle flips.
            base.OnPointerUp(eventData);

            Camera camera = this.Camera;

            if(camera == null)
            {
                if(RectTransformUtility.RectangleContainsScreenPoint(this.SelfRect, eventData.position))
                {
                    // base.OnPointerClick keeps Toggle's rule that only the left button flips
                    // isOn, and only while the toggle is active and interactable.
                    base.OnPointerClick(eventData);
                }
            }
            else
            {
                if(RectTransformUtility.RectangleContainsScreenPoint(this.SelfRect, eventData.position, camera))
                {
                    base.OnPointerClick(eventData);
                }
            }
        }
    }
}
