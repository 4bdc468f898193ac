/*
 * Sizes this rect's height every frame to the Text's preferred height plus padding, with no cap.
 * For example, a preferred height 300 with padding 40 gives 340.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowHeightByText1 : MonoBehaviour
{
    [SerializeField]
    private Text _source;
    [SerializeField]
    private float _padding;

    private RectTransform _target;

    private void Awake()
    {
        _target = GetComponent<RectTransform>();
        Update();
    }

    private void Update()
    {
        var size = _target.sizeDelta;
        size.y = _source.preferredHeight + _padding;
        _target.sizeDelta = size;
    }
}
