/*
 * Lists what an offer set grants, one localized line per good, and shows that text on a panel;
 * Close hides the panel again.
 */
using System;
using System.Text;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class OffersRevenueView : MonoBehaviour
{
    [SerializeField]
    private Text _revenue;

    [SerializeField]
    private Panel _panel;

    public void Show([NotNull]ServerResponseOffers.Set set)
    {
        var builder = new StringBuilder(100);
        // A crystals good prints its amount; a card good prints the translated name of the term
        // Techcards/tech plus the card id, so card_id 5 looks up Techcards/tech5.
        foreach (var good in set.goods)
        {
            switch (good.type)
            {
                case ServerResponseOffers.PaymentType.crystals:
                    builder.AppendLine(string.Format(LocalizationManager.GetTermTranslation("Offers/Revenue/Crystalls"), good.amount));
                    break;
                case ServerResponseOffers.PaymentType.card:
                    var cardName = "tech" + good.card_id;
                    builder.AppendLine(string.Format(LocalizationManager.GetTermTranslation("Offers/Revenue/Card"), LocalizationManager.GetTermTranslation(string.Format("Techcards/{0}", cardName))));
                    break;
                default:
                    // Any other payment type throws before the text is set or the panel is shown.
                    throw new ArgumentOutOfRangeException();
            }
        }

        _revenue.text = builder.ToString();
        _panel.Show();
    }

    [UsedImplicitly]
    public void Close()
    {
        _panel.Hide();
    }
}
