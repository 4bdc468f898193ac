/*
 * After SwitchOff is called, waits three seconds, destroys the child objects named Fire and
 * FireTruck when present, and deactivates its own object; another call restarts the wait, and
 * disabling cancels it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwitchoffDelayed : MonoBehaviour {

    public void SwitchOff()
    {
        StopAllCoroutines();
        StartCoroutine(Delay());
    }

    public void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator Delay()
    {
        yield return new WaitForSeconds(3.0f);
        var fire = transform.Find("Fire");
        if (fire != null)
            Destroy(fire.gameObject);
        fire = transform.Find("FireTruck");
        if (fire != null)
            Destroy(fire.gameObject);
        gameObject.SetActive(false);
    }
}
