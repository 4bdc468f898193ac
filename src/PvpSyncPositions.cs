/*
 * Keeps this RectTransform at the world-position offset from _source that it had in Awake,
 * reapplying the offset every frame so it follows _source.
 */
using EZ_Pooling;
using JetBrains.Annotations;
using UnityEngine;

public class PvpSyncPositions : MonoBehaviour
{
    [SerializeField]
    private RectTransform _source;

    private RectTransform _transform;

    private Vector3 _offset;

    private void Awake()
    {
        _transform = (RectTransform) this.transform;
        _offset = _transform.position - _source.position;
    }

    private void Update()
    {
        _transform.position = _source.position + _offset;
    }
}
