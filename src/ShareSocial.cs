/*
 * Start and Update have empty bodies, so this component performs no work.
 */
#pragma warning disable 0618

using Facebook.Unity;
using UnityEngine;

public class ShareSocial : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
        
    }
}
