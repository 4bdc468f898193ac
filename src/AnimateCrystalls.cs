/*
 * Spawns pooled icons that fly from a screen position to a crystal or power counter, then returns
 * them to the pool. Awake picks the parent for the icons once. Animate chooses the prefab, target
 * and flight time by type, spawns up to ten scattered, randomly tilted copies, and tweens each one
 * to the target while rotating it upright. The caller's callback hangs on the first icon's
 * rotation tween.
 */
using System;
using DG.Tweening;
using EZ_Pooling;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

#pragma warning disable 0618

public class AnimateCrystalls : MonoBehaviour
{
    [SerializeField]
    private Transform _prefab;

    [SerializeField]
    private Transform _prefabPower;

    [SerializeField]
    private Transform _crystallsTarget;

    [SerializeField]
    private Transform _powerTarget;

    public enum Type
    {
        Crystalls,
        Power,
    }

    private Transform _self;

    private Transform _root;

    private void Awake()
    {
        _self = transform;

        _root = _self.root;
        // Icons are parented to the last child of the hierarchy root rather than to the root
        // itself.
        _root = _root.GetChild(_root.childCount - 1);

        if(SceneManager.GetActiveScene().name == "Map" || SceneManager.GetActiveScene().name == "Moon") {
            // In the Map and Moon scenes, the icons go under that child's direct child named UI;
            // FindChild returns null when no such child exists.
            _root = _root.FindChild("UI");
        }
    }

    public void Animate(int count, Vector3 fromPosition, Type type = Type.Crystalls, Action onComplete = null)
    {
        Transform prefab = null;
        Vector3 target;
        float duration = 2f;
        switch(type)
        {
            case Type.Crystalls:
                prefab = _prefab;
                target = _crystallsTarget.position;
                break;

            case Type.Power:
                duration = 0.8f;
                prefab = _prefabPower;
                target = _powerTarget.position;
                break;
            default:
                throw new ArgumentOutOfRangeException("type", type, null);
        }

        // At most ten icons are spawned whatever the count, so 25 crystals give 10 icons; a count
        // of zero or less spawns none, and onComplete then never runs.
        count = Math.Min(count, 10);
        for(int i = 0; i < count; i++)
        {
            // Start points scatter within a circle of radius 50 times ScreenScale around
            // fromPosition, and each icon is tilted by -90 to 90 degrees about Z.
            var spawned = EZ_PoolManager.Spawn(prefab, fromPosition + (Vector3) (Random.insideUnitCircle) * 50 * ReferencesHolder.Instance.ScreenScale, Quaternion.AngleAxis(Random.Range(-90f, 90f), Vector3.forward));
            spawned.SetParent(_root);
            // SetParent keeps world scale by default, so the local scale is reset to one after
            // reparenting.
            spawned.localScale = Vector3.one;
            // The move and the rotation draw separate random delays of 0 to 0.5 s, so an icon may
            // finish rotating before or after it arrives; only the move tween despawns it.
            spawned.DOMove(target, duration).SetDelay(Random.Range(0, 0.5f)).SetEase(Ease.InOutCubic).OnComplete(() =>
            {
                EZ_PoolManager.Despawn(spawned);
            });
            var tweener = spawned.DOLocalRotate(Vector3.zero, duration).SetEase(Ease.InOutCubic).SetDelay(Random.Range(0, 0.5f));
            // The callback rides on the first icon's rotation, so it runs once, when that rotation
            // ends, not when all icons have landed.
            if(i == 0)
                tweener.OnComplete(() =>
                {
                    if(onComplete != null)
                        onComplete();
                });
        }
    }
}
