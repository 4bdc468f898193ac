/*
 * Keeps serialized references to sprites, Spine data and objects on a single object that survives
 * scene loads; any later copy destroys itself.
 */
using Spine.Unity;
using UnityEngine;

public class MemoryHolder : MonoBehaviour
{
    [SerializeField]
    private Sprite[] _sprites;
    [SerializeField]
    private SkeletonDataAsset[] _skeletonDataAssets;
    [SerializeField]
    private GameObject[] _gameObjects;

    private static MemoryHolder Instance { get; set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
