/*
 * Moves a pooled UI item straight down inside its parent rect at a fixed speed until it reaches a
 * landing line near the parent's bottom edge, then settles it. On landing, a non-gold Spine
 * graphic freezes, a gold one plays its landing clip once, and plain items despawn three seconds
 * later. OnSpawned resets the animation and landing offset and restarts Fall. Fall also stores the
 * per-second step that PredictY reads.
 */
using Spine.Unity;
using UnityEngine;

public class DropItem : MonoBehaviour
{
    [SerializeField]
    private SkeletonDataAsset _skeletonData;
    [SerializeField]
    [SpineAnimation("", "_skeletonData")]
    private string[] _animIdle;
    [SerializeField]
    private bool _isBuks;
    [SerializeField]
    private bool _isGold;

    private SkeletonGraphic _skeletonGraphic;
    [SerializeField]
    private float _dropSpeed = -98f;

    private float _offset;

    private int _lastGoldAnim;
    private Vector2 _step;

    public bool IsGold { get { return _isGold; } }

    public float PredictY(float time)
    {
        // _step stays zero until Fall's first frame, so before then the prediction is just the
        // current y. Example: a step y of -98 and a time of 0.5 give the current y minus 49.
        var step = _step.y * time;
        var rect = base.transform as RectTransform;
        return rect.anchoredPosition.y + step;
    }

    private void Awake()
    {
        _skeletonGraphic = GetComponent<SkeletonGraphic>();
    }

    private void OnSpawned()
    {
        if(_skeletonGraphic != null)
        {
            _skeletonGraphic.freeze = false;
            if (_isGold)
            {
                _skeletonGraphic.AnimationState.ClearTracks();
                // Gives 0 or 2, an even index into _animIdle. For example, 2 loops _animIdle[2]
                // while falling and Fall plays _animIdle[3] on landing, so gold items need at
                // least four entries.
                _lastGoldAnim = Random.Range(0, 2)*2;
                _skeletonGraphic.AnimationState.SetAnimation(0, _animIdle[_lastGoldAnim], true);
                _offset = 80f;
            }
            else
            {
                _skeletonGraphic.AnimationState.SetAnimation(0, _animIdle[Random.Range(0, _animIdle.Length)], true);
                _offset = 80f;
            }
        }
        else
        {
            _offset = 0f;
        }
        
        StopAllCoroutines();

        StartCoroutine(Fall());
    }

    private System.Collections.IEnumerator Fall()
    {
        yield return new WaitForEndOfFrame();
        var rect = base.transform as RectTransform;
        var parent = rect.parent as RectTransform;

        // Converts the local downward speed to a world direction once per fall, so a rotated
        // hierarchy tilts the path. It is then scaled by Time.deltaTime each frame.
        _step = rect.TransformDirection(0f, _dropSpeed, 0f);
        do
        {
            rect.anchoredPosition += _step * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        while (rect.localPosition.y > parent.rect.yMin + rect.sizeDelta.y + 30f - _offset);
        if (_skeletonGraphic != null)
        {
            if (!_isGold)
            {
                _skeletonGraphic.freeze = true;
            }
            else
            {
                _skeletonGraphic.AnimationState.SetAnimation(0, _animIdle[_lastGoldAnim + 1], false);
            }
        }

        // Buks and gold items stay where they landed until DespawnAfter or another despawn removes
        // them.
        if (!_isBuks && !_isGold)
        {
            yield return new WaitForSeconds(3f);
            EZ_Pooling.EZ_PoolManager.Despawn(rect);
        }
    }

    private void OnDespawned()
    {
        StopAllCoroutines();
    }

    public void DespawnAfter(float sec)
    {
        // Also stops a running Fall, so the item halts where it is.
        StopAllCoroutines();
        StartCoroutine(DespawnAfterRoutine(sec));
    }

    private System.Collections.IEnumerator DespawnAfterRoutine(float sec)
    {
        yield return new WaitForSeconds(sec);
        EZ_Pooling.EZ_PoolManager.Despawn(transform);
    }

}
