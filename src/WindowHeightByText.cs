/*
 * Sizes this rect's height every frame to the source height plus both paddings, capped at 1160.
 * For example, a source of 1000 with padding 100 and 100 gives 1200, which is clamped to 1160.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowHeightByText : MonoBehaviour
{
    [SerializeField]
    private RectTransform _source;
    [SerializeField]
    private float _padding;

    private RectTransform _target;

    public float AdditionalPadding { get; set; }

    private void Awake()
    {
        _target = GetComponent<RectTransform>();
        // Called here as well, so the height is correct before the first frame draws.
        Update();
    }

    private void Update()
    {
        var size = _target.sizeDelta;
        size.y = Mathf.Min(_source.sizeDelta.y + _padding + AdditionalPadding, 1160);
        _target.sizeDelta = size;
    }
}
