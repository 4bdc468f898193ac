/*
 * Moves a car sprite along x from the first child marker to the second, over and over. Each run
 * uses a random sprite and waits a random 1 to 7 seconds first. Runs begin from Unity's Start and
 * restart whenever PvpManager enters a state other than Idle, Defending or SelectTarget. Those
 * three states stop the car and park it at the first marker.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class PvpCar : MonoBehaviour
{
    [SerializeField]
    private Sprite[] _sprites;
    [SerializeField]
    private float _speed = 10f;

    private Transform _transform;
    private float[] _positions;
    private SpriteRenderer _sprite;
    private bool _initFlipX;

    private Sequence _seq;
    
    
    private void Awake()
    {
        _transform = transform;
        _sprite = GetComponent<SpriteRenderer>();
        _initFlipX = _sprite.flipX;
        // Markers are read once, as x positions in the parent's space to match localPosition. At
        // least two children are needed, because runs move to _positions[1].
        _positions = new float[_transform.childCount];

        for (var i = 0; i < _positions.Length; i++)
        {
            var point = _transform.GetChild(i).position;
            point = _transform.parent.InverseTransformPoint(point);
            _positions[i] = point.x;
        }

        var curPos = _transform.localPosition;
        curPos.x = _positions[0];
        _transform.localPosition = curPos;
    }

    private void OnEnable()
    {
        PvpManager.StateChanged += PvpManagerOnStateChanged;
    }

    private void OnDisable()
    {
        PvpManager.StateChanged -= PvpManagerOnStateChanged;
    }

    private void PvpManagerOnStateChanged(PvpManager.State state)
    {
        if (state == PvpManager.State.Idle || 
            state == PvpManager.State.Defending || 
            state == PvpManager.State.SelectTarget)
        {
            StopAllCoroutines();
            // DOKill(false) drops the running move without completing it, so the car is parked
            // without first jumping to the far marker.
            _transform.DOKill(false);
            _seq?.Kill(true);
            _sprite.flipX = _initFlipX;
            var curPos = _transform.localPosition;
            curPos.x = _positions[0];
            _transform.localPosition = curPos;
        }
        else
        {
            _transform.DOKill(false);
            StopAllCoroutines();
            StartCoroutine(Start());
        }
    }

    private IEnumerator Start()
    {
        _transform.DOKill(false);
        _seq?.Kill( true );
        _sprite.flipX = _initFlipX;
        var curPos = _transform.localPosition;
        curPos.x = _positions[0];
        _transform.localPosition = curPos;
        // Integer Random.Range excludes the upper bound, so the index stays inside a non-empty
        // _sprites.
        _sprite.sprite = _sprites[Random.Range(0, _sprites.Length)];
        yield return new WaitForSeconds(Random.Range(1f, 7f));
        // SetSpeedBased makes _speed units per second, so run time grows with the gap between
        // markers.
        _transform.DOLocalMoveX(_positions[1], _speed)
            .SetSpeedBased()
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                // Each finished run starts the next one.
                StartCoroutine(Start());
            });
    }
}
