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
        var t = base.transform as RectTransform;

        // The step comes from the first frame's deltaTime and then stays fixed. The distance per
        // frame is constant, so screen speed follows the frame rate.
        var step = t.TransformDirection(0f, _speed*Time.deltaTime, 0f);

        var timer = 0f;
        // The item lives about one second of accumulated frame time.
        do
        {
            t.localPosition += step;
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        while (timer < 1f);

        EZ_Pooling.EZ_PoolManager.Despawn(t);
    }

    private void OnDespawned()
    {
        StopAllCoroutines();
    }

}
