/*
 * Shows how many tech cards are Available, recounting on enable and on every CardBought event
 * while the object is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardsLink : MonoBehaviour
{
    [SerializeField]
    private Text _cardsCount;

    private void OnEnable()
    {
        EventManager.CardBought += UpdateUI;

        UpdateUI();
    }

    /// <summary>
    /// Pairs with the subscription in OnEnable, so each enable adds exactly one handler.
    /// </summary>
    private void OnDisable()
    {
        EventManager.CardBought -= UpdateUI;
    }

    private void UpdateUI()
    {
        int count = 0;
        for (int i = 0; i < TechCardManager.TechCards.Length; i++)
        {
            if (!TechCardManager.TechCards[i].Available) continue;
            count++;
        }
        _cardsCount.text = count.ToString("0");
    }
}
