/*
 * Runs a daily shop of three single-card offers plus a pack, all bought with crystals. Offer IDs
 * and their expiry live in the save data, so they survive restarts. On enable, and then once per
 * second in a coroutine, the offers are regenerated when expired and the UI is filled. Buying
 * levels up the chosen cards where their limit allows, charges the price from the matching
 * CardOffer's price component and raises events so other views refresh. Slot indexes 0 to 2 are
 * the single offers, and any higher index in BuyCard is the pack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class CardsShop : MonoBehaviour
{
    [SerializeField]
    private CardPreview _cardPreview;
    [SerializeField]
    private Text _timer;
    [SerializeField]
    private Sprite _bkgGold;
    [SerializeField]
    private Sprite _bkgSimple;
    [SerializeField]
    private Sprite _buttonBkgGold;
    [SerializeField]
    private Sprite _buttonBkgSimple;
    /// <summary>
    /// Slots 0 to 2 hold the daily offers; FillOffers and BuyCard also read a slot 3 whose price
    /// component prices the pack.
    /// </summary>
    [SerializeField]
    private CardOffer[] _offers = new CardOffer[3];

    [Serializable]
    public class CardOffer
    {
        public CardsShopItemPrice GetPrice;
        public Image Icon;
        public Text Price;
        public Image Bkg;
        public Image ButtonBkg;
        /// <summary>
        /// Runtime-only; set by FillOffers and read by BuyCard.
        /// </summary>
        [NonSerialized, HideInInspector]
        public string Id;
    }

    private void OnEnable()
    {
        if (Game.Storage.SaveData.ShopCardsOfferEnd < CoreExtensions.Now)
        {
            GenerateNewOffers();
        }
        FillOffers();
        // Stopping first keeps a single countdown running when the shop is re-enabled.
        StopAllCoroutines();
        StartCoroutine(CheckOffersEnd());
    }

    private IEnumerator CheckOffersEnd()
    {
        while (true)
        {
            TimeSpan span = Game.Storage.SaveData.ShopCardsOfferEnd - CoreExtensions.Now;
            // The remaining time is shown before the wait, so the label updates immediately on
            // enable.
            _timer.text = span.ToProgressTime();
            yield return new WaitForSeconds(1f);
            if (Game.Storage.SaveData.ShopCardsOfferEnd < CoreExtensions.Now)
            {
                GenerateNewOffers();
                FillOffers();
            }
        }
    }

    private void GenerateNewOffers()
    {
        // Three distinct active cards weighted by Chance; draw order decides which slot each card
        // takes.
        TechCard[] cards = CardsExtensions.GetRandomCards(TechCardManager.TechCards, 3, CardsExtensions.AllActiveCards);
        var data = Game.Storage.SaveData;
        data.ShopCard1 = cards[0].ID;
        data.ShopCard2 = cards[1].ID;
        data.ShopCard3 = cards[2].ID;
        // New offers last one day from generation, and the save is written at once.
        data.ShopCardsOfferEnd = CoreExtensions.Now.AddDays(1);
        Game.Storage.Save(false);
    }

    private void FillOffers()
    {
        var data = Game.Storage.SaveData;

        //карта 1
        TechCard card = Game.Instance.TechCardManager[data.ShopCard1];
        // Gold cards cost 500 crystals and simple ones 100; SetPrice also re-evaluates the buy
        // button.
        _offers[0].GetPrice.SetPrice(card.IsGold ? 500u : 100u);
        _offers[0].Icon.sprite = card.Icon;
        _offers[0].Price.text = _offers[0].GetPrice.GetPrice().ToString("0");
        _offers[0].Id = data.ShopCard1;
        _offers[0].Bkg.sprite = card.IsGold ? _bkgGold : _bkgSimple;
        _offers[0].ButtonBkg.sprite = card.IsGold ? _buttonBkgGold : _buttonBkgSimple;

        //карта 2
        card = Game.Instance.TechCardManager[data.ShopCard2];
        _offers[1].GetPrice.SetPrice(card.IsGold ? 500u : 100u);
        _offers[1].Icon.sprite = card.Icon;
        _offers[1].Price.text = _offers[1].GetPrice.GetPrice().ToString("0");
        _offers[1].Id = data.ShopCard2;
        _offers[1].Bkg.sprite = card.IsGold ? _bkgGold : _bkgSimple;
        _offers[1].ButtonBkg.sprite = card.IsGold ? _buttonBkgGold : _buttonBkgSimple;

        //карта 3
        card = Game.Instance.TechCardManager[data.ShopCard3];
        _offers[2].GetPrice.SetPrice(card.IsGold ? 500u : 100u);
        _offers[2].Icon.sprite = card.Icon;
        _offers[2].Price.text = _offers[2].GetPrice.GetPrice().ToString("0");
        _offers[2].Id = data.ShopCard3;
        _offers[2].Bkg.sprite = card.IsGold ? _bkgGold : _bkgSimple;
        _offers[2].ButtonBkg.sprite = card.IsGold ? _buttonBkgGold : _buttonBkgSimple;

        // The pack slot keeps its serialized price and only has its label refreshed.
        _offers[3].Price.text = _offers[3].GetPrice.GetPrice().ToString("0");
    }

    [UsedImplicitly]
    public void ShowCard(int idx)
    {
        TechCard card = null;
        switch (idx)
        {
            case 0:
                card = Game.Instance.TechCardManager[Game.Storage.SaveData.ShopCard1];
                break;
            case 1:
                card = Game.Instance.TechCardManager[Game.Storage.SaveData.ShopCard2];
                break;
            case 2:
                card = Game.Instance.TechCardManager[Game.Storage.SaveData.ShopCard3];
                break;
            default:
                throw new ArgumentOutOfRangeException("idx");
        }
        // The preview flies out of the offer icon and shows the next level, which is what a
        // purchase gives.
        _cardPreview.Show(card, _offers[idx].Icon.transform, true);
    }

    [UsedImplicitly]
    public void BuyCard(int idx)
    {
        uint price = _offers[idx].GetPrice.GetPrice();

        List<TechCard> cards = new List<TechCard>(5);
        if (idx <= 2)
        {
            string id = _offers[idx].Id;
            TechCard card = Game.Instance.TechCardManager[id];
            cards.Add(card);
        }
        else
        {
            // A pack is one weighted active gold card plus four distinct active simple cards,
            // drawn independently.
            cards.Add(CardsExtensions.GetRandomCards(TechCardManager.TechCards, 1, CardsExtensions.AllActiveGoldCards)[0]);
            cards.AddRange(CardsExtensions.GetRandomCards(TechCardManager.TechCards, 4, CardsExtensions.AllActiveSimpleCards));
        }
        bool anyLeveledUp = false;
        for (int i = 0; i < cards.Count; i++)
        {
            // JsonLimit 0 means no cap here; otherwise a card levels only while below its limit,
            // so a level 5 card with limit 5 stays at 5.
            if (cards[i].JsonLimit == 0 || cards[i].JsonLimit > cards[i].Level)
            {
                cards[i].Level++;
                anyLeveledUp = true;
            }
        }

        // Crystals are charged only when at least one card leveled; a pack with some capped cards
        // still costs the full price and shows all five cards.
        if (anyLeveledUp)
        {
            ChestController.Instance.Show(cards.ToArray(), 0, 0);
            SoundManager.PlayAward();
            Game.Storage.Crystals -= price;
            Game.Storage.Save(false);
            // Bonuses are recomputed after saving, then money and card events fire so price
            // buttons and counters refresh.
            TechCardManager.RefrashBonuses();
            EventManager.OnMoneyChanged();
            EventManager.OnCardBought();
        }
        else
        {
            // When no card could level, nothing is charged and a localized message is shown
            // instead.
            MessageBox.Show(MessageBox.ViewType.Secretary, "Msg/NoCardsUpgrade/Title",
                "Msg/NoCardsUpgrade/Info",
                buttonNoTranslated: "Msg/NoCardsUpgrade/Button");
        }
    }
}
