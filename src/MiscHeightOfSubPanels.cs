using System.Collections;
using UnityEngine;

/// <summary>
/// One object with Save set records its height; the others copy that stored height.
/// </summary>
public class MiscHeightOfSubPanels : MonoBehaviour
{
    public static float Height { get; private set; }

    [SerializeField]
    private bool Save;

    private IEnumerator Start()
    {
        // Waits a second so layout has sized the saving panel before Height is read or applied.
        yield return new WaitForSeconds(1);

        var rect = (RectTransform) transform;

        if (Save)
        {
            Height = rect.sizeDelta.y;
        }
        else
        {
            // The saving panel may resume after this one in the same frame, so the copy waits one
            // frame more.
            yield return null;
            var delta = rect.sizeDelta;
            delta.y = Height;
            rect.sizeDelta = delta;
        }
    }
}
