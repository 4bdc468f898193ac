using Spine.Unity;
using UnityEngine;

/// <summary>
/// The look of the main character for a gender (Resources/Chars/Man, Chars/Woman).
/// </summary>
public class CharacterPrefab : ScriptableObject
{
    public SkeletonDataAsset SkeletonData;
    public Material Material;
}
