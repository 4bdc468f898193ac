using UnityEngine;

public class RectMeta
{
    public RectTransform Parent;
    public RectTransform Self;
    public int SiblingIndex;
    public RectTransform Placeholder;

    /// <summary>Puts Self back in its old place and drops the placeholder (see CoreExtensions.Pop).</summary>
    public void Restore()
    {
        Self.SetParent(Parent, true);
        // Set after reparenting, because SetParent makes Self the last child.
        Self.SetSiblingIndex(SiblingIndex);
        if (Placeholder != null) Object.Destroy(Placeholder.gameObject);
    }
}
