using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offer to collect a building's revenue before its time is up, for crystals
/// (BuildingInfo.GetCollectBoosPrice, which falls as the time runs out).
/// </summary>
public class EarlyCollectView : MonoBehaviour
{
    [SerializeField] private Text _price;

    private BuildingInfo _buildingInfo;

    public void Show(BuildingInfo buildingInfo)
    {
        _buildingInfo = buildingInfo;
        _price.text = buildingInfo.GetCollectBoosPrice().ToString();
        gameObject.SetActive(true);
    }

    [UsedImplicitly]
    public void Collect()
    {
        uint price = (uint) _buildingInfo.GetCollectBoosPrice();
        if (price > Game.Storage.Crystals)
        {
            BuyTutor.ShowMissing(transform, BuyTutor.Currency.Crystalls, null, price - Game.Storage.Crystals);
            return;
        }
        Game.Storage.Crystals -= price;
        _buildingInfo.Collect(false, true);
        gameObject.SetActive(false);
    }

    [UsedImplicitly]
    public void Cancel()
    {
        gameObject.SetActive(false);
    }
}
