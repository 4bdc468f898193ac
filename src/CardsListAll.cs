/*
 * Builds a list of CardsListItem copies, one per tech card, on first enable and refreshes them on
 * later enables. Items are created once under this object in numeric order of the digits in each
 * card ID. They are kept in a dictionary keyed by ID, which Fill then uses to re-initialize each
 * item with the current card state.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardsListAll : MonoBehaviour
{
    [SerializeField]
    private CardsListItem _template;

    private Dictionary<string, CardsListItem> _cards;

    private void OnEnable()
    {
        // _cards doubles as the initialized flag and is null only before the first Init.
        if (_cards == null)
            Init();
        else
            Fill();
    }

    private void Init()
    {
        Transform transform = base.transform;
        List<TechCard> cards = new List<TechCard>(TechCardManager.TechCards);
        _cards = new Dictionary<string, CardsListItem>(cards.Count);

        // Sorting by the first run of digits puts tech2 before tech12, unlike a plain string
        // comparison; every ID needs a digit run, since int.Parse of an empty match throws.
        cards.Sort((c1, c2) =>
        {
            string m1 = System.Text.RegularExpressions.Regex.Match(c1.ID, @"\d+").Value;
            string m2 = System.Text.RegularExpressions.Regex.Match(c2.ID, @"\d+").Value;
            return int.Parse(m1).CompareTo(int.Parse(m2));
        });

        for (int i = 0; i < cards.Count; i++)
        {
            TechCard card = cards[i];
            CreateCard(card, transform);
        }
    }

    private void CreateCard(TechCard card, Transform parent)
    {
        GameObject go = Instantiate(_template.gameObject);
        CardsListItem item = go.GetComponent<CardsListItem>();
        item.Init(card);
        go.name = card.ID;
        // Dictionary.Add throws on a duplicate key, so card IDs must be unique.
        _cards.Add(card.ID, item);

        Transform itemTransform = go.transform;
        itemTransform.SetParent(parent);
        // SetParent keeps world scale by default, so local scale is reset to one afterwards.
        itemTransform.localScale = Vector3.one;
        // Appending in loop order makes sibling order follow the sorted list.
        itemTransform.SetAsLastSibling();

        go.SetActive(true);
    }

    private void Fill()
    {
        TechCard[] cards = TechCardManager.TechCards;
        for (int i = 0; i < cards.Length; i++)
        {
            TechCard card = cards[i];
            // The lookup assumes the card set has not changed since Init; an unknown ID throws
            // KeyNotFoundException.
            CardsListItem item = _cards[card.ID];
            item.Init(card);
        }
    }
}
