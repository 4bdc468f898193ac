/*
 * On each enable the object grows from 0.1 to full scale over 0.5 s. Then it loops forever: a
 * shake around z, then a 1 s pause.
 */
using DG.Tweening;
using UnityEngine;

public class ShakeOnEnable : MonoBehaviour {
	[SerializeField] private float _strength = 15f;
	[SerializeField] private float _randomness = 90f;
	[SerializeField] private float _interval = 1f;
	[SerializeField] float _duration = 0.75f;
	[SerializeField] int _vibrato = 10;
	[SerializeField] int _loops = -1;

	private RectTransform _rectTransform;
	private Sequence _sequence;

	void Awake() {
		_rectTransform = GetComponent<RectTransform>();
	}

	void OnEnable() {
		// Kills any earlier loop so that enabling again never stacks a second shake.
		if (_sequence != null) _sequence.Kill();
		_rectTransform.localScale = Vector3.one * 0.1f;
		_rectTransform.DOKill();
		_rectTransform.DOScale(1f, 0.5f).OnComplete(() => {
			_sequence = DOTween.Sequence();
			// Vector3.forward * _strength limits the shake to the z axis, with _strength as its
			// size.
			_sequence.Append(_rectTransform.DOShakeRotation(_duration, Vector3.forward * _strength, _vibrato, _randomness));
			_sequence.AppendInterval(1f);
			_sequence.SetLoops(-1);
			_sequence.Play();
		});
	}

	void OnDisable() {
		if (_sequence != null) _sequence.Kill();
	}
}
