/*
 * Holds a purchase price in crystals and enables its buy button only while the player has at least
 * that many, re-checking on enable, whenever CrystalsChanged fires and whenever the price is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardsShopItemPrice : MonoBehaviour, IGetPrice
{
    [SerializeField]
    private Button _buyButton;
    [SerializeField]
    private uint _price = 100;

    private void Awake()
    {
        // Subscribed from Awake to OnDestroy rather than per enable, so the button stays current
        // even while this object is disabled.
        EventManager.CrystalsChanged += OnEnable;
    }

    private void OnDestroy()
    {
        EventManager.CrystalsChanged -= OnEnable;
    }

    private void OnEnable()
    {
        _buyButton.interactable = Game.Storage.Crystals >= _price;
    }

    public uint GetPrice()
    {
        return _price;
    }

    public void SetPrice(uint price)
    {
        _price = price;
        // Reusing OnEnable applies the new price to the button immediately.
        OnEnable();
    }
}
