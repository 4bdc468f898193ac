/*
 * Moves a spawned UI item upward by a fixed per-frame step for about one second of frame time,
 * then returns it to the pool.
 */
using UnityEngine;

public class FlyingOffMoney : MonoBehaviour
{
    [SerializeField]
    private float _speed = 50f;

    private void OnSpawned()
    {
        StopAllCoroutines();

        StartCoroutine(Fly());
    }

    private System.Collections.IEnumerator Fly()
    {
        yield return new WaitForEndOfFrame();
        var rect = base.transform as RectTransform;

        // The step uses only the first frame's deltaTime, so the distance covered grows with the
        // frame count rather than with elapsed time.
        var step = rect.TransformDirection(0f, _speed*Time.deltaTime, 0f);

        var timer = 0f;
        do
        {
            rect.localPosition += step;
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        while (timer < 1f);

        EZ_Pooling.EZ_PoolManager.Despawn(rect);
    }

    private void OnDespawned()
    {
        StopAllCoroutines();
    }

}
