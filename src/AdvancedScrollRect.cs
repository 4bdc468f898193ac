using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AdvancedScrollRect : ScrollRect
{
    /// <summary>
    /// Assumes centred content, e.g. content 1000 and viewport 600 allow ±200. Smaller content
    /// has no room to move and rests centred: 400 in 600 ends at 0.
    /// </summary>
    public void ClampScroll()
    {
        Vector2 viewportSize = this.viewport.rect.size;
        Vector2 contentSize = this.content.rect.size;

        Vector2 maxDif = contentSize / 2 - viewportSize / 2;
        maxDif = new Vector2(Mathf.Max(maxDif.x, 0f), Mathf.Max(maxDif.y, 0f));

        Vector2 anchoredPosition = this.content.anchoredPosition;
        if(anchoredPosition.x > maxDif.x)
        {
            anchoredPosition.x = maxDif.x;
        }
        else if(anchoredPosition.x < -maxDif.x)
        {
            anchoredPosition.x = -maxDif.x;
        }
        if(anchoredPosition.y > maxDif.y)
        {
            anchoredPosition.y = maxDif.y;
        }
        else if(anchoredPosition.y < -maxDif.y)
        {
            anchoredPosition.y = -maxDif.y;
        }

        this.content.anchoredPosition = anchoredPosition;
    }
}
