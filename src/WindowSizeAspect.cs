/*
 * On enable, picks the panel's position and height from the screen's width-to-height ratio.
 */
using UnityEngine;

public class WindowSizeAspect : MonoBehaviour
{
    [SerializeField] private RectTransform _pif;

    private void OnEnable()
    {
        // A portrait 1080x1920 screen gives 0.5625, which takes the second branch, y 79 with
        // height 612. Ratios above 0.7 use y 175 with height 419.
        var aspect = (float) Screen.width / Screen.height;
        if (aspect > 0.7f)
        {
            // Vector2.up times a value also sets the anchored x to 0.
            _pif.anchoredPosition = Vector2.up * 175;
            var sizeDelta = _pif.sizeDelta;
            sizeDelta.y = 419;
            _pif.sizeDelta = sizeDelta;
        }
        else
        {
            _pif.anchoredPosition = Vector2.up * 79;
            var sizeDelta = _pif.sizeDelta;
            sizeDelta.y = 612;
            _pif.sizeDelta = sizeDelta;
        }
    }
}
