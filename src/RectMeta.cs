using UnityEngine;

public class RectMeta
{
    public RectTransform Parent;
    public RectTransform Self;
    public int SiblingIndex;
    public RectTransform Placeholder;
}
