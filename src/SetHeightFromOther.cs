/*
 * Sizes this object to the summed heights of the source rects plus padding. For example, sources
 * of 100 and 50 with padding 10 give 160.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class SetHeightFromOther : MonoBehaviour
{
    [SerializeField]
    private bool _useLayoutElement;

    [SerializeField]
    private float _padding;

    [SerializeField]
    private RectTransform[] _source;



    /// <summary>
    /// Waits for the end of the first frame so the sources already have their layout size.
    /// </summary>
    IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        Process();
    }

    void Process()
    {
        float height = 0;
        for (int i = 0; i < _source.Length; i++)
        {
            height += _source[i].sizeDelta.y;
        }
        height += _padding;

        if (_useLayoutElement)
        {
            GetComponent<LayoutElement>().preferredHeight = height;
        }
        else
        {
            // Sets sizeDelta to (0, height), which also zeroes the width delta.
            GetComponent<RectTransform>().sizeDelta = Vector2.up * height;          
        }
    }

    /// <summary>
    /// Recomputes one frame later, for callers whose sources have just changed.
    /// </summary>
    public void ProcessDelayed()
    {
        StartCoroutine(Delay());
    }

    IEnumerator Delay()
    {
        yield return null;
        Process();
    }
}
