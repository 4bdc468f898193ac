/*
 * An empty component whose Start and Update methods do nothing.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class OfferViewItem : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
