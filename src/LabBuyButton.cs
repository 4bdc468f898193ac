using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Crystal mark laid over the buy button of an ability row. A tap buys through the button when it
/// can be used; when crystals are short, it offers the missing ones.
/// </summary>
public class LabBuyButton : MonoBehaviour
{
    public Button ButtonTarget;

    [UsedImplicitly]
    public void OnClick()
    {
        if (ButtonTarget.interactable)
        {
            ButtonTarget.onClick.Invoke();
            return;
        }
        uint price = ButtonTarget.GetComponentInParent<PlayerUpgradeItem>().GetPrice();
        if (price > Game.Storage.Crystals)
        {
            BuyTutor.ShowMissing(transform, BuyTutor.Currency.Crystalls, null, price - Game.Storage.Crystals);
        }
    }
}
