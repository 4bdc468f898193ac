/*
 * Shows and hides a UI panel with one of four animations, using DOTween and a
 * Closed/Opening/Open/Closing state. Every tween is tagged with the GameObject as its id, so
 * DOTween.Kill(gameObject) stops them all. Each tween's completion sets the final state,
 * deactivates the object after a close, raises AnimationFinished, and calls _onHide once closed.
 * Init should run first so that the pose and state match whether the object starts active.
 */
using System;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

public class Panel : MonoBehaviour
{
	private const float AnimationDuration = 0.2f;

	private enum State
	{
		Closed,
		Opening,
		Open,
		Closing
	}

	/// <summary>
	/// Starts as Closed, the enum's default, until Init or Show changes it.
	/// </summary>
	private State _state;

	public enum AnimationType
	{
		None,
		Fade,
		SlideUp,
		Zoom,
	}

	[SerializeField]
	private AnimationType _animation;

	[SerializeField]
	private Ease _ease = Ease.Linear;

	[SerializeField]
	private UnityEvent _onHide;

	/// <summary>
	/// Show stores the anchored position here before zooming toward (0,0), and Hide tweens back to
	/// it.
	/// </summary>
	private Vector2 _zoomInitPos;

	public bool IsAnimating
	{
		get { return _state == State.Opening || _state == State.Closing; }
	}

	public bool IsVisible
	{
		get { return _state != State.Closed; }
	}

	public event Action AnimationFinished;

    /// <summary>
    /// Puts the panel into its resting closed or open pose, and state, according to whether the
    /// GameObject is active, so the first animation starts from the right place.
    /// </summary>
    public void Init()
    {
        // An inactive object gets the closed pose and keeps the Closed state. An active one
        // becomes Open, and its Zoom scale is left as it is.
        if (!gameObject.activeSelf)
        {
            switch (_animation)
            {
                case AnimationType.Fade:
                    var canvasGroup = GetComponent<CanvasGroup>();
                    if (canvasGroup == null)
                    {
                        canvasGroup = gameObject.AddComponent<CanvasGroup>();
                    }

                    canvasGroup.alpha = 0f;
                    break;

                case AnimationType.SlideUp:
                    var rect = GetComponent<RectTransform>();
                    // Moves the panel below its rest position by its own height: a height of 400
                    // puts it at y = -400.
                    rect.anchoredPosition = new Vector2(0, -rect.rect.height);
                    break;

                case AnimationType.Zoom:
                    transform.localScale = Vector3.one * 0.1f;
                    break;
            }
        }
        else
        {
            _state = State.Open;
            switch (_animation)
            {
                case AnimationType.Fade:
                    var canvasGroup = GetComponent<CanvasGroup>();
                    if (canvasGroup == null)
                    {
                        canvasGroup = gameObject.AddComponent<CanvasGroup>();
                    }

                    canvasGroup.alpha = 1f;
                    break;

                case AnimationType.SlideUp:
                    var rect = GetComponent<RectTransform>();
                    rect.anchoredPosition = new Vector2(0, 0);
                    break;
            }
        }
    }

    [UsedImplicitly]
	public void Toogle()
	{
		// Closing reverses into Show and Opening reverses into Hide, after the running tweens are
		// stopped.
		DOTween.Kill(gameObject);
		switch (_state)
		{
			case State.Closed:
			case State.Closing:
				Show();
				break;
			case State.Opening:
			case State.Open:
				Hide();
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	public void Show()
	{
		// A close still running would end after this open and turn the panel off, so it is killed.
		DOTween.Kill(gameObject);
		_state = State.Opening;
		// The object is activated before tweening so it can be seen while it animates.
		gameObject.SetActive(true);
		switch (_animation)
		{
			case AnimationType.None:
				// With no animation, the panel opens at once and the finish event fires
				// synchronously.
				_state = State.Open;
				OnAnimationFinished();
				break;

			case AnimationType.Fade:
				var canvasGroup = GetComponent<CanvasGroup>();
				if (canvasGroup == null)
				{
					canvasGroup = gameObject.AddComponent<CanvasGroup>();
				}

				// Fades from the current alpha, so an interrupted fade picks up where it stopped.
				DOTween.To(() => canvasGroup.alpha, value => canvasGroup.alpha = value, 1f, AnimationDuration)
					   .SetEase(_ease)
					   .SetId(gameObject)
					   .OnComplete(() =>
						   {
							   _state = State.Open;
							   OnAnimationFinished();
						   });
				break;

			case AnimationType.SlideUp:
				var rect = GetComponent<RectTransform>();
				DOTween.To(() => rect.anchoredPosition, value => rect.anchoredPosition = value, new Vector2(0, 0), AnimationDuration)
					   .SetEase(_ease)
					   .SetId(gameObject)
					   .OnComplete(() =>
						   {
							   _state = State.Open;
							   OnAnimationFinished();
						   });
				break;

			case AnimationType.Zoom:
				var zoomRect = GetComponent<RectTransform>();
				_zoomInitPos = zoomRect.anchoredPosition;
				// The scale tween has no completion callback. The state is set when the position
				// tween, of the same length, completes.
				zoomRect.DOScale(Vector3.one, AnimationDuration).SetEase(_ease).SetId(gameObject);
				DOTween.To(() => zoomRect.anchoredPosition, value => zoomRect.anchoredPosition = value, new Vector2(0, 0), AnimationDuration)
				       .SetEase(_ease)
				       .SetId(gameObject)
					   .OnComplete(() =>
					   {
						   _state = State.Open;
						   OnAnimationFinished();
					   });

                break;

		    default:
				throw new ArgumentOutOfRangeException();
		}
	}

	public void Hide()
	{
		_state = State.Closing;
		switch (_animation)
		{
			case AnimationType.None:
				_state = State.Closed;
				// With no animation, the panel deactivates and finishes at once.
				gameObject.SetActive(false);
				OnAnimationFinished();
				break;

			case AnimationType.Fade:
				var canvasGroup = GetComponent<CanvasGroup>();
				if (canvasGroup == null)
				{
					canvasGroup = gameObject.AddComponent<CanvasGroup>();
				}

				DOTween.To(() => canvasGroup.alpha, value => canvasGroup.alpha = value, 0f, AnimationDuration)
					   .SetEase(_ease)
					   .SetId(gameObject)
					   .OnComplete(() =>
						   {
							   _state = State.Closed;
							   gameObject.SetActive(false);
							   OnAnimationFinished();
						   });
				break;

			case AnimationType.SlideUp:
				var rect = GetComponent<RectTransform>();
				// Slides down by the panel's current height, back to where Init placed a closed
				// panel.
				DOTween.To(() => rect.anchoredPosition, value => rect.anchoredPosition = value, new Vector2(0, -rect.rect.height), AnimationDuration)
					   .SetEase(_ease)
					   .SetId(gameObject)
					   .OnComplete(() =>
						   {
							   _state = State.Closed;
							   gameObject.SetActive(false);
							   OnAnimationFinished();
						   });
				break;
			case AnimationType.Zoom:
				var zoomRect = GetComponent<RectTransform>();
				zoomRect.DOScale(Vector3.one * 0.1f, AnimationDuration).SetEase(_ease).SetId(gameObject);
				// Moves back to the position stored by the last Show while shrinking to 0.1 scale.
				DOTween.To(() => zoomRect.anchoredPosition, value => zoomRect.anchoredPosition = value, _zoomInitPos, AnimationDuration)
				       .SetEase(_ease)
					   .SetId(gameObject)
					   .OnComplete(() =>
						   {
							   _state = State.Closed;
							   gameObject.SetActive(false);
							   OnAnimationFinished();
						   });
                break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Listeners are told after every open and close, but _onHide runs only when the state is
	/// Closed.
	/// </summary>
	protected virtual void OnAnimationFinished()
	{
		if (AnimationFinished != null)
			AnimationFinished();

		if (_state == State.Closed)
		{
			_onHide.Invoke();
		}
	}
}
