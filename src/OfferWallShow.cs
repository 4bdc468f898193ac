/*
 * Opens the IronSource offerwall for the "DefaultOfferWall" placement when called.
 */
using JetBrains.Annotations;
using UnityEngine;

public class OfferWallShow : MonoBehaviour
{
    [UsedImplicitly]
    public void ShowOfferwall()
    {
        IronSource.Agent.showOfferwall("DefaultOfferWall");
    }
}
