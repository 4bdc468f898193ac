/*
 * Shows the offers the server sent, one at a time, and lets the player page through them and buy
 * one. OnEnable takes ServerApi.Offers, or hides the parent panel and asks for a new list when
 * there are none. ShowOffer rebuilds the reward row from the first set's goods and sets the title,
 * discount badge, price text and buy button. Buy picks a set, stores the chosen offer and set
 * indices here and on ServerApi, and then either starts a store purchase behind the wait panel or
 * charges crystals and calls PerformRevenue at once. PerformRevenue grants that set's goods.
 * Update refreshes the countdown every frame and closes the view when the offer expires.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class OffersView : MonoBehaviour
{
    [SerializeField] private Text _timeRemaining;
    [SerializeField] private Text _tite;
    [SerializeField] private Text _buyText;
    [SerializeField] private Image _imageCrystalls;
    [SerializeField] private Button _buyButton;

    [SerializeField, Space] private GameObject _rewardCry;
    [SerializeField] private GameObject _rewardTech;
    [SerializeField] private GameObject _plusTemplate;
    [SerializeField] private RectTransform _root;
    [SerializeField] private GameObject _offersButton;

    [SerializeField, Space] private Image _discountBadge;
    [SerializeField] private Text _discountText;
    [SerializeField] private Sprite[] _discountSprites;
    [SerializeField] private Color[] _discountColors;

    [SerializeField, Space] private Image _background;
    [SerializeField] private Sprite[] _backgroudSprites;


    /// <summary>
    /// Whatever ServerApi.Offers returned when the view was enabled; _idx and PurchasingOfferIndex
    /// both index into it.
    /// </summary>
    public List<ServerResponseOffers.Offer> Offers;
    /// <summary>
    /// Buy sets these two before any reward is granted, and PerformRevenue reads them instead of
    /// _idx.
    /// </summary>
    public int PurchasingOfferIndex;
    public int PurchasingSetIndex;
    /// <summary>
    /// Index of the offer on screen. OnEnable resets it to 0, and Next and Prev keep it within
    /// 0..Count-1.
    /// </summary>
    private int _idx;

    private static void Save() { Game.Storage.Save(false); }

    private void OnEnable()
    {
        ServerApi.StopShowOfferDelay();

        _idx = 0;
        Offers = ServerApi.Offers;
        // A null or empty list draws nothing: the panel closes and a fresh list is requested.
        if (Offers == null || Offers.Count == 0)
        {
            GetComponentInParent<Panel>().Hide();
            ServerApi.GetOffers();
            return;
        }

        ShowOffer(_idx);
    }


    private void ShowOffer(int idx)
    {
        var offer = Offers[idx];
        // The opened offer's id is written to save data and saved each time an offer is shown.
        Game.Storage.SaveData.LastOpenedOfferId = offer.id;
        Save();
        _tite.text = LocalizationManager.GetTermTranslation(string.Format("Offers/Offer{0}", offer.product_id));
        // The badge only depends on discount being nonzero; its text and sprite are not set here.
        if (offer.discount != 0)
        {
            _discountBadge.gameObject.SetActive(true);
        }
        else
        {
            _discountBadge.gameObject.SetActive(false);
        }

        // Walks backwards so removals do not shift the children still to visit. Inactive children
        // under _root are left in place, and only active ones from earlier calls are destroyed.
        for (var j = _root.childCount - 1; j >= 0; j--)
        {
            var item = _root.GetChild(j);
            if (!item.gameObject.activeSelf)
                continue;

            Destroy(item.gameObject);
        }

        // Only the first set is drawn, even though Buy may grant a different set by weight.
        for (var i = 0; i < offer.sets[0].goods.Count; i++)
        {
            var reward = offer.sets[0].goods[i];

            GameObject newReward;
            switch (reward.type)
            {
                case ServerResponseOffers.PaymentType.crystals:
                    newReward = Instantiate(_rewardCry);
                    break;
                case ServerResponseOffers.PaymentType.card:
                    newReward = Instantiate(_rewardTech);
                    break;
                default: throw new ArgumentOutOfRangeException();
            }

            newReward.SetActive(true);
            var rect = newReward.GetComponent<RectTransform>();
            rect.SetParent(_root);
            rect.localScale = Vector3.one;
            rect.SetAsLastSibling();

            var icon = newReward.GetComponent<Image>();
            var text = newReward.GetComponentInChildren<Text>();
            switch (reward.type)
            {
                case ServerResponseOffers.PaymentType.crystals:
                    text.text = reward.amount.ToString();
                    break;
                case ServerResponseOffers.PaymentType.card:
                    // For card goods, the icon that changes is the Image at [Mask]/Icon, not the
                    // one on the entry's root.
                    icon = rect.FindChild("[Mask]").FindChild("Icon").GetComponent<Image>();
                    icon.sprite = IconHolder.Instance.Dictionary["tech" + reward.card_id];
                    text.text = LocalizationManager.GetTermTranslation("Offers/lvl+1");
                    var referenceTechCard = ReferencesHolder.Instance.TechCardManager["tech" + reward.card_id];
                    // The golden frame is shown only when the referenced tech card is gold.
                    rect.FindChild("[Mask]").FindChild("[GoldenFrame]").GetComponent<Image>().enabled = referenceTechCard.IsGold;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // A plus sign goes between entries but not after the last one: three goods give "A + B
            // + C", which is two plus signs.
            if (offer.sets[0].goods.Count - 1 == i)
                continue;

            newReward = Instantiate(_plusTemplate);
            newReward.SetActive(true);

            rect = newReward.GetComponent<RectTransform>();
            rect.SetParent(_root);
            rect.localScale = Vector3.one;
            rect.SetAsLastSibling();
        }

        // Called directly so the countdown text is filled now rather than on the next frame; it
        // also closes the view if the offer has already expired.
        Update();

        if (offer.payment_type == ServerResponseOffers.PaymentType.crystals)
        {
            _buyText.text = string.Format(LocalizationManager.GetTermTranslation("Offers/Buy"), offer.crystals);
            _imageCrystalls.gameObject.SetActive(true);
            // Crystal offers can only be bought when affordable: with 90 crystals and a price of
            // 100, the button is disabled.
            _buyButton.interactable = Game.Storage.Crystals >= offer.crystals;
        }
        else
        {
            // Money offers show the store's localized price for the product with the offer's
            // StoreIndependentId, and the button is always enabled.
            var product = IapManager.Instance.Controller.products.WithID(offer.StoreIndependentId);
            _buyText.text = string.Format(LocalizationManager.GetTermTranslation("Offers/Buy"),
                product.metadata.localizedPriceString);
            _imageCrystalls.gameObject.SetActive(false);
            _buyButton.interactable = true;
        }
    }

    [UsedImplicitly]
    public void Buy()
    {
        var offer = Offers[_idx];
        ServerResponseOffers.Set set;
        int setIndex;
        // Each set index is added to the list as many times as its weight, so weights 2 and 1 give
        // [0, 0, 1] and set 0 wins with a 2/3 chance. A set with weight 0 is never picked.
        if (offer.sets.Count == 1)
        {
            set = offer.sets[0];
            setIndex = 0;
        }
        else
        {
            var list = new List<int>();
            for (var i = 0; i < offer.sets.Count; i++)
            {
                for (var j = 0; j < offer.sets[i].weight; j++)
                    list.Add(i);
            }

            var rnd = Random.Range(0, list.Count);
            setIndex = list[rnd];
            set = offer.sets[setIndex];
        }

        // The store callback reports the offer bought through ServerApi's indices.
        PurchasingOfferIndex = ServerApi.PurchasingOfferIndex = _idx;
        PurchasingSetIndex = ServerApi.PurchasingSetIndex = setIndex;
        // For money offers, PerformRevenue is not called here. The store payload is
        // "offerId;setId", and the wait panel stays up.
        if (offer.payment_type == ServerResponseOffers.PaymentType.money)
        {
            PanelManager.WaitPanel(true);
            IapManager.Instance.Controller.InitiatePurchase(offer.StoreIndependentId,
                string.Format("{0};{1}", offer.id, set.id));
        }
        else
        {
            // The crystal path tells the server and grants the rewards right away, without waiting
            // for a reply.
            ServerApi.OffersBuy(offer.id, set.id);
            PerformRevenue();
        }

        GetComponentInParent<Panel>().Hide();
    }

    /// <summary>
    /// Grants the set chosen by Buy, found through PurchasingOfferIndex and PurchasingSetIndex, so
    /// it still works after _idx has changed. It hides the wait panel first, and takes the crystal
    /// price only from crystal offers.
    /// </summary>
    public void PerformRevenue()
    {
        PanelManager.WaitPanel(false);
        var offer = Offers[PurchasingOfferIndex];
        var set = offer.sets[PurchasingSetIndex];

        if (offer.payment_type == ServerResponseOffers.PaymentType.crystals)
            Game.Storage.Crystals -= (uint)offer.crystals;

        var changedTech = new List<TechCard>();
        foreach (var good in set.goods)
        {
            switch (good.type)
            {
                case ServerResponseOffers.PaymentType.crystals:
                    Game.Storage.Crystals += (uint)good.amount;
                    ReferencesHolder.Instance.Crystalls.Animate(good.amount, ReferencesHolder.Instance.ScreenCenter,
                        AnimateCrystalls.Type.Crystalls);
                    break;
                case ServerResponseOffers.PaymentType.card:
                    var card = ReferencesHolder.Instance.TechCardManager["tech" + good.card_id];
                    // A JsonLimit of 0 means there is no cap. With a limit of 5, a card at level 5
                    // is not raised and is left out of changedTech, but bonuses are still
                    // refreshed.
                    if (card.JsonLimit == 0 || card.JsonLimit > card.Level)
                    {
                        ReferencesHolder.Instance.TechCardManager["tech" + good.card_id].Level++;
                        changedTech.Add(card);
                    }

                    TechCardManager.RefrashBonuses();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // Shows the chest with only the cards that actually gained a level.
        ChestController.Instance.Show(changedTech.ToArray(), 0u, 0u);

        SoundManager.PlayAward();
        EventManager.OnMoneyChanged();
        EventManager.OnCardBought();
        Save();
    }

    [UsedImplicitly]
    public void Next()
    {
        // Wraps from the last offer back to the first; Prev wraps the other way.
        _idx++;
        if (_idx >= Offers.Count)
            _idx = 0;
        ShowOffer(_idx);
    }

    [UsedImplicitly]
    public void Prev()
    {
        _idx--;
        if (_idx < 0)
            _idx = Offers.Count - 1;
        ShowOffer(_idx);
    }

    /// <summary>
    /// The countdown always reads Offers[0].DateUTC, whichever offer is shown. It uses the long
    /// format from one hour up and the short one below. Once time runs out, it hides the panel and
    /// the offers button (through Game when it exists, otherwise through the serialized button) and
    /// requests new offers.
    /// </summary>
    private void Update()
    {
        if (Offers == null || Offers.Count == 0)
            return;

        var offer = Offers[0];
        var timeLeft = offer.DateUTC - CoreExtensions.UnbiasedNowServer;
        _timeRemaining.text = timeLeft.TotalHours >= 1 ? timeLeft.ToProgressTime() : timeLeft.ToShortProgressTime();
        if (timeLeft.TotalSeconds <= 0)
        {
            GetComponentInParent<Panel>().Hide();
            if (Game.Instance != null)
                Game.Instance.OffersButton.SetActive(false);
            else
                _offersButton.SetActive(false);
            ServerApi.GetOffers();
        }
    }
}
