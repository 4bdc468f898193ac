/*
 * Every frame, sets this rect's width to the source width plus padding, raised to a minimum when
 * one is set.
 */
using UnityEngine;

public class WindowTitleSize : MonoBehaviour
{
    [SerializeField]
    private RectTransform _source;
    [SerializeField]
    private float _padding;
    [SerializeField]
    private float _minWidth;

    private RectTransform _target;

    private void Awake()
    {
        _target = GetComponent<RectTransform>();
    }

    private void Update()
    {
        var size = _target.sizeDelta;
        size.x = _source.sizeDelta.x + _padding;
        // The minimum is ignored when it is 10 or less. For example, source 80 plus padding 20
        // gives 100; a minimum of 150 raises this to 150, but a minimum of 5 leaves it at 100.
        if (_minWidth > 10 && size.x < _minWidth)
            size.x = _minWidth;
        _target.sizeDelta = size;
    }
}
