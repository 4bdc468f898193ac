/*
 * Animates a reward item through a small state machine. Show grows it from the start anchor to the
 * middle anchor. Hide either finishes that entrance or shrinks the item toward the end anchor,
 * then fires the callbacks and deactivates it.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ChestItem : MonoBehaviour, IChestItem
{
	private enum States
	{
		BeginShow,
		Stay,
		EndShow,
		End
	}
	[SerializeField]
	private Text _value;

	[SerializeField]
	private Text _title;

	[SerializeField]
	private RectTransform _anchorEnd;

	[SerializeField]
	private RectTransform _anchorStart;

	[SerializeField]
	private RectTransform _anchorMid;

	private States _state = States.End;

	[CanBeNull]
	private Action _itemHidden;

	[CanBeNull]
	public Action BeforeItemHidden;

	public uint Value { get; set; }
	
	public void SetEnd([NotNull] RectTransform target)
	{
		_anchorEnd = target;
	}

	public void Show([NotNull] Action itemHidden)
	{
		// A Show call made while the item is still animating or visible is ignored; only the End
		// state accepts a new Show.
		if (_state != States.End)
			return;
		_state = States.BeginShow;
		gameObject.SetActive(true);
		_itemHidden = itemHidden;
		_value.text = Value.MoneyFormat();
		_title.SetAlpha(1);
		transform.localScale = Vector3.one * 0.2f;
		transform.position = _anchorStart.position;
		transform.DOScale(Vector3.one, 1);
		transform.DOMove(_anchorMid.position, 1).OnComplete(() => _state = States.Stay);
	}

	public void Hide()
	{
		switch (_state)
		{
			// Hiding during the entrance only jumps the tweens to their final values and leaves
			// the item in Stay, so a second Hide call is needed to start the exit.
			case States.BeginShow:
				transform.DOKill(true);
				_state = States.Stay;
				break;
			case States.Stay:
				_title.DOFade(0, 0.2f);
				transform.DOScale(Vector3.one * 0.2f, 0.5f);
				transform.DOMove(_anchorEnd.position, 0.5f).OnComplete(() =>
				{
					_state = States.End;
					BeforeItemHidden?.Invoke();
					_itemHidden();
					// The one-shot hook is cleared after every exit, so it must be set again for
					// each showing.
					BeforeItemHidden = null;
					gameObject.SetActive(false);
				});
				_state = States.EndShow;
				break;
		}
	}
}
