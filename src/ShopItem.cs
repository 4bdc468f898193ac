/*
 * A single shop tile that shows, refreshes and sells one item, chosen by its Type: gold rain,
 * timer reset and double revenue are paid in crystals, the crystal packs and building save go
 * through the in-app store, and an offer comes from the server and is paid either way. OnEnable
 * calls Init, which fills the labels and sets whether the button can be pressed. OnEnable runs
 * again whenever crystals change, the store finishes initialising or the language changes. Buy
 * spends crystals or starts a store purchase and then saves. PerformRevenue grants an offer's
 * goods, reading the offer and set indices that Buy stored in ServerApi.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class ShopItem : MonoBehaviour, IGetPrice
{
    /// <summary>
    /// Picks the tile's content in Init and its purchase path in Buy. GoldRain, ResetTimers and
    /// DoubleRevenue cost crystals. The Crystals, Pack and SaveBuildings entries use the store.
    /// Offer can be either, depending on the server data.
    /// </summary>
    public enum Type
    {
        GoldRain,
        ResetTimers,
        DoubleRevenue,
        Crystals1,
        Crystals2,
        Crystals3,
        Pack1,
        Pack2,
        Pack3,
        Offer,
        SaveBuildings,
    }

    [SerializeField]
    private Type _id;

    /// <summary>
    /// Awake reads the id to choose its event subscriptions, and SetOffer overwrites it with Offer.
    /// </summary>
    public Type Id
    {
        get
        {
            return this._id;
        }
        set
        {
            this._id = value;
        }
    }

    [SerializeField]
    private Text _price;

    [SerializeField]
    private Text _description;

    [SerializeField]
    private Text _title;

    [SerializeField]
    private Image _crystal;

    [SerializeField]
    private Image _icon;

    [SerializeField]
    private GameObject _activatedGo;

    [SerializeField]
    private Text _activatedText;

    [SerializeField]
    private Sprite _crystalImage;

    [SerializeField]
    private Sprite _goldenRainImage;

    [SerializeField]
    private Sprite _resetTimersImage;

    [SerializeField]
    private Sprite _doubleRevenueImage;

    [SerializeField]
    private Sprite _packImage;

    [SerializeField]
    private Sprite _saveBuildingsImage;

    [SerializeField]
    private GameObject _popupText;

    [SerializeField]
    private GameObject _popupButton;

    [SerializeField]
    private Text _extraText1;

    [SerializeField]
    private Text _extraText2;

    [SerializeField]
    private GameObject _extraIcon1;

    [SerializeField]
    private GameObject _extraIcon2;

    /// <summary>
    /// Found in Awake as the first Button among the children. Init, Update and SetOffer toggle its
    /// interactable state, and the double revenue and building save cases toggle its visibility.
    /// </summary>
    private Button _button;
    /// <summary>
    /// Crystal price of the item. Init sets it for the three crystal items and
    /// IsResetTimerAvailable sets it again. SetOffer sets it for crystal offers. The store items
    /// never set it, so for them it keeps its last value, starting at zero.
    /// </summary>
    private int _priceValue;

    /// <summary>
    /// Index into ServerApi.Offers, or -1 until SetOffer is called. Init skips the Offer case while
    /// it is negative.
    /// </summary>
    private int _offerIdx = -1;

    /// <summary>
    /// Revenue of all built buildings over 24 hours, worked out by Init and paid out by Buy.
    /// </summary>
    private BigNumber.FastBigNumber _goldRainRevenue;

    /// <summary>
    /// Timer that hides the popup text. Kept so that a new tap can cancel the previous one.
    /// </summary>
    private Sequence _sequence;

    /// <summary>
    /// Guards against adding the localisation handler twice, because OnEnable also runs from events
    /// while the tile is already enabled.
    /// </summary>
    private bool _subscribedForLocalization;

    /// <summary>
    /// Subscribes OnEnable to whichever event can change the tile's content. Crystal-priced items
    /// follow the crystal balance, and store items wait for store initialisation. SaveBuildings
    /// takes both, because it reaches the else branch and the later check as well.
    /// </summary>
    private void Awake()
    {
        this._button = this.GetComponentInChildren<Button>();

        if (this._id == Type.GoldRain || this._id == Type.ResetTimers || this._id == Type.DoubleRevenue || this._id == Type.Offer)
        {
            EventManager.CrystalsChanged += this.OnEnable;
        }
        else
        {
            IapManager.Initialized += this.OnEnable;
        }

        if (this._id == Type.SaveBuildings)
        {
            EventManager.CrystalsChanged += this.OnEnable;
        }
    }

    /// <summary>
    /// Must mirror Awake exactly, or the static events keep holding a destroyed object. The
    /// localisation handler goes too, as OnEnable may add it to an inactive entry.
    /// </summary>
    private void OnDestroy()
    {
        LocalizationManager.OnLocalizeEvent -= OnEnable;
        if (this._id == Type.GoldRain || this._id == Type.ResetTimers || this._id == Type.DoubleRevenue || this._id == Type.Offer)
        {
            EventManager.CrystalsChanged -= this.OnEnable;
        }
        else
        {
            IapManager.Initialized -= this.OnEnable;
        }

        if (this._id == Type.SaveBuildings)
        {
            EventManager.CrystalsChanged -= this.OnEnable;
        }
    }

    /// <summary>
    /// Runs each frame for the two items whose state changes over time. Double revenue swaps the
    /// buy button for a countdown while the bonus lasts. Reset timers rechecks availability.
    /// </summary>
    private void Update()
    {
        if (this._id == Type.DoubleRevenue)
        {
            // Active while the saved end time is still in the future. The display objects are
            // toggled only on a change of state, not every frame.
            if (Game.Storage.SaveData.RevenueX2End24Hours > CoreExtensions.Now)
            {
                if (!this._activatedGo.activeSelf)
                {
                    this._activatedGo.SetActive(true);
                    this._button.gameObject.SetActive(false);
                }

                // One second is added before formatting, so 10.5 s left is shown from 11.5 s.
                TimeSpan delta = Game.Storage.SaveData.RevenueX2End24Hours - CoreExtensions.Now + TimeSpan.FromSeconds(1.0f);

                this._activatedText.text = delta.ToProgressTime();
            }
            else
            {
                if (this._activatedGo.activeSelf)
                {
                    this._activatedGo.SetActive(false);
                    this._button.gameObject.SetActive(true);
                }
            }
        }
        else if (this._id == Type.ResetTimers)
        {
            this._button.interactable = this.IsResetTimerAvailable();
            // The popup button, which explains why the item can't be bought, is shown exactly when
            // the buy button is disabled.
            this._popupButton.SetActive(!this._button.interactable);
        }
    }

    /// <summary>
    /// True when at least one unlocked super ability is restoring and the player can afford the
    /// price. It also refreshes _priceValue as a side effect.
    /// </summary>
    private bool IsResetTimerAvailable()
    {
        // At tutorial step 8 the item is always offered. This returns before the price or the
        // ability states are read.
        if (Game.Storage.SaveData.Statistics.TutorialStep == 8)
        {
            return true;
        }

        bool available = false;

        for (int i = 0; i < Game.Instance.SuperAbilities.Length; ++i)
        {
            // Skips abilities that are not unlocked (level 0) or not restoring. The first ability
            // that passes both checks is enough, so the loop stops there.
            if (Game.Instance.SuperAbilities[i].Level == 0 ||
                Game.Instance.SuperAbilities[i].AbilityState != SuperAbility.State.Restoring)
            {
                continue;
            }

            available = true;

            break;
        }

        this._priceValue = Game.Storage.Defaults.ShopResetTimersPrice;

        // Even with a restoring ability, the result turns false when crystals fall below the
        // price. For example, a price of 50 with 40 crystals gives false.
        available &= this._priceValue <= Game.Storage.Crystals;

        return available;
    }

    /// <summary>
    /// Called from a UI event. It shows the popup text for five seconds.
    /// </summary>
    [UsedImplicitly]
    public void ShowPopup()
    {
        this._popupText.SetActive(true);

        // Killing the running timer means that tapping again restarts the full five seconds, so an
        // older timer can't hide the text early.
        if (this._sequence != null)
        {
            this._sequence.Kill();
        }

        this._sequence = DOTween.Sequence();

        this._sequence.AppendInterval(5.0f);
        this._sequence.OnComplete
        (() =>
        {
            this._popupText.SetActive(false);
        });
    }

    /// <summary>
    /// Public so it can be attached to the crystal, store and localisation events. Each call
    /// rebuilds the tile through Init.
    /// </summary>
    public void OnEnable()
    {
        Init();

        if (!_subscribedForLocalization)
        {
            LocalizationManager.OnLocalizeEvent += OnEnable;
            _subscribedForLocalization = true;
        }
    }

    /// <summary>
    /// Dropping the localisation handler while the tile is disabled stops language changes from
    /// refreshing a hidden tile. The flag reset lets the next OnEnable subscribe again.
    /// </summary>
    private void OnDisable()
    {
        LocalizationManager.OnLocalizeEvent -= OnEnable;
        _subscribedForLocalization = false;
    }

    /// <summary>
    /// Rebuilds every label, icon and button state for the current id. Any id outside the enum
    /// throws.
    /// </summary>
    private void Init()
    {
        // Kill(true) completes the tutorial's buy sequence before killing it, so the sequence's
        // end state is applied.
        if (TutorialManager.BuyTutorSequence != null)
        {
            TutorialManager.BuyTutorSequence.Kill(true);
        }

        // Both popup parts start hidden. Only the reset timers case shows the popup button again.
        this._popupButton.SetActive(false);
        this._popupText.SetActive(false);

        switch (this._id)
        {
            case Type.GoldRain:
                this._priceValue = Game.Storage.Defaults.ShopGoldRainPrice;
                this._title.text = LocalizationManager.GetTermTranslation("Shop/GoldRain/Title");
                this._icon.sprite = this._goldenRainImage;

                DateTime now = CoreExtensions.Now;
                // The window is one day in seconds: 24 × 60 × 60 = 86400.
                int seconds = 24 * 60 * 60;
                BigNumber.FastBigNumber sum = 0;
                for (int i = 0; i < Game.Instance.BuildingInfos.Length; ++i)
                {
                    // Buildings at level 0 add nothing to the sum.
                    if (Game.Instance.BuildingInfos[i].Level == 0)
                    {
                        continue;
                    }

                    sum += Game.Instance.BuildingInfos[i].GetRevenueForTime(now, seconds);
                }

                // Stored so that Buy pays out this amount without computing it again.
                this._goldRainRevenue = sum;
                this._description.text = String.Format(LocalizationManager.GetTermTranslation("Shop/GoldRain/Info"), this._goldRainRevenue.MoneyFormat());
                this._price.text = this._priceValue.ToString();
                this._crystal.enabled = true;
                this._button.interactable = this._priceValue <= Game.Storage.Crystals;
                break;
            case Type.ResetTimers:
                this._priceValue = Game.Storage.Defaults.ShopResetTimersPrice;
                this._title.text = LocalizationManager.GetTermTranslation("Shop/ResetTimers/Title");
                this._description.text = LocalizationManager.GetTermTranslation("Shop/ResetTimers/Info");
                this._icon.sprite = this._resetTimersImage;
                this._price.text = this._priceValue.ToString();
                this._crystal.enabled = true;
                this._button.interactable = this.IsResetTimerAvailable();
                if (!this._button.interactable)
                {
                    this._popupButton.SetActive(true);
                }

                break;
            case Type.DoubleRevenue:
                this._priceValue = Game.Storage.Defaults.ShopDoubleRevenuePrice;
                this._title.text = LocalizationManager.GetTermTranslation("Shop/DoubleRevenue/Title");
                this._description.text = LocalizationManager.GetTermTranslation("Shop/DoubleRevenue/Info");
                this._icon.sprite = this._doubleRevenueImage;
                this._price.text = this._priceValue.ToString();
                this._crystal.enabled = true;
                this._button.interactable = this._priceValue <= Game.Storage.Crystals;
                break;
            case Type.Crystals1:
                this._icon.sprite = this._crystalImage;
                this._crystal.enabled = false;
                // The first extra label holds the base crystal amount and the second holds the
                // bonus. Items without a bonus clear the second label and hide its icon.
                this._extraText1.text = 180.ToString();
                this._extraText2.text = string.Empty;

                // The extra icons are checked for null because a tile may have none assigned.
                if (this._extraIcon1 != null)
                {
                    this._extraIcon1.SetActive(true);
                }

                if (this._extraIcon2 != null)
                {
                    this._extraIcon2.SetActive(false);
                }

                // The format takes the amount, and with a bonus, as in the next cases, the bonus
                // second. For example, 1000 and 200 fill CryDesc.
                this._description.text = string.Format(LocalizationManager.GetTermTranslation("Shop/IAP/CryDescNoBonus"), 180);
                var product = IapManager.Instance.Controller.products.WithID("crystals1");
                // The price text is the store's localised price string for the product id, not a
                // crystal amount.
                this._price.text = product.metadata.localizedPriceString;
                this._button.interactable = true;
                break;
            case Type.Crystals2:
                this._icon.sprite = this._crystalImage;
                this._crystal.enabled = false;
                this._extraText1.text = 1000.ToString();
                this._extraText2.text = "+ " + 200;

                if (this._extraIcon1 != null)
                {
                    this._extraIcon1.SetActive(true);
                }

                if (this._extraIcon2 != null)
                {
                    this._extraIcon2.SetActive(true);
                }

                this._description.text = string.Format(LocalizationManager.GetTermTranslation("Shop/IAP/CryDesc"), 1000, 200);
                product = IapManager.Instance.Controller.products.WithID("crystals2");
                this._price.text = product.metadata.localizedPriceString;
                this._button.interactable = true;
                break;
            case Type.Crystals3:
                this._icon.sprite = this._crystalImage;
                this._crystal.enabled = false;
                this._extraText1.text = 3500.ToString();
                this._extraText2.text = "+ " + 800;

                if (this._extraIcon1 != null)
                {
                    this._extraIcon1.SetActive(true);
                }

                if (this._extraIcon2 != null)
                {
                    this._extraIcon2.SetActive(true);
                }

                this._description.text = string.Format(LocalizationManager.GetTermTranslation("Shop/IAP/CryDesc"), 3500, 800);
                product = IapManager.Instance.Controller.products.WithID("crystals3");
                this._price.text = product.metadata.localizedPriceString;
                this._button.interactable = true;
                break;
            case Type.Pack1:
                this._icon.sprite = this._crystalImage;
                this._crystal.enabled = false;
                this._extraText1.text = 500.ToString();
                this._extraText2.text = string.Empty;

                if (this._extraIcon1 != null)
                {
                    this._extraIcon1.SetActive(true);
                }

                if (this._extraIcon2 != null)
                {
                    this._extraIcon2.SetActive(false);
                }

                this._description.text = string.Format(LocalizationManager.GetTermTranslation("Shop/IAP/CryDescNoBonus"), 500);
                product = IapManager.Instance.Controller.products.WithID("pack1");
                this._price.text = product.metadata.localizedPriceString;
                this._button.interactable = true;
                break;
            case Type.Pack2:
                this._icon.sprite = this._crystalImage;
                this._crystal.enabled = false;
                this._extraText1.text = 1500.ToString();
                this._extraText2.text = "+ " + 300;

                if (this._extraIcon1 != null)
                {
                    this._extraIcon1.SetActive(true);
                }

                if (this._extraIcon2 != null)
                {
                    this._extraIcon2.SetActive(true);
                }

                this._description.text = string.Format(LocalizationManager.GetTermTranslation("Shop/IAP/CryDesc"), 1500, 300);
                product = IapManager.Instance.Controller.products.WithID("pack2");
                this._price.text = product.metadata.localizedPriceString;
                this._button.interactable = true;
                break;
            case Type.Pack3:
                this._icon.sprite = this._crystalImage;
                this._crystal.enabled = false;
                this._extraText1.text = 2500.ToString();
                this._extraText2.text = "+ " + 500;

                if (this._extraIcon1 != null)
                {
                    this._extraIcon1.SetActive(true);
                }

                if (this._extraIcon2 != null)
                {
                    this._extraIcon2.SetActive(true);
                }

                this._description.text = string.Format(LocalizationManager.GetTermTranslation("Shop/IAP/CryDesc"), 2500, 500);
                product = IapManager.Instance.Controller.products.WithID("pack3");
                this._price.text = product.metadata.localizedPriceString;
                this._button.interactable = true;
                break;
            case Type.SaveBuildings:
                this._icon.sprite = this._saveBuildingsImage;
                this._crystal.enabled = false;
                this._title.text = LocalizationManager.GetTermTranslation("Shop/IAP/SaveBuildings");
                this._extraText1.text = string.Empty;
                this._extraText2.text = string.Empty;
                this._description.text = LocalizationManager.GetTermTranslation("Shop/IAP/SaveBuildings/Info");

                // Here the product lookup is wrapped, so an exception is logged and the rest of
                // the setup still runs. The price text keeps its previous value.
                try
                {
                    product = IapManager.Instance.Controller.products.WithID("save");
                    this._price.text = product.metadata.localizedPriceString;
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }

                // Once the save flag is set, the buy button is replaced by the activated marker.
                if (Game.Storage.SaveData.SaveBuildings)
                {
                    this._activatedGo.SetActive(true);
                    this._button.gameObject.SetActive(false);
                }
                else
                {
                    this._activatedGo.SetActive(false);
                    this._button.gameObject.SetActive(true);
                }

                break;
            case Type.Offer:
                // Does nothing until SetOffer has given a valid index that still exists in the
                // server list.
                if (this._offerIdx >= 0)
                {
                    if (ServerApi.Offers != null && ServerApi.Offers.Count > this._offerIdx)
                    {
                        var offer = ServerApi.Offers[this._offerIdx];
                        if (offer.payment_type == ServerResponseOffers.PaymentType.crystals)
                        {
                            // Crystal offers reuse the price that SetOffer stored. Only
                            // affordability is refreshed here.
                            this._button.interactable = this._priceValue <= Game.Storage.Crystals;
                        }
                        else
                        {
                            var prod = IapManager.Instance.Controller.products.WithID(offer.StoreIndependentId);
                            this._price.text = prod.metadata.localizedPriceString;
                            this._button.interactable = true;
                        }
                    }
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Called from a UI event. Crystal items are applied at once. Store items are only started
    /// here. The game is saved after every case that doesn't throw.
    /// </summary>
    [UsedImplicitly]
    public void Buy()
    {
        switch (this._id)
        {
            case Type.GoldRain:
                // The crystal items subtract the price without checking the balance again. They
                // rely on the button having been disabled when the balance was too low.
                Game.Storage.Crystals -= (uint)this._priceValue;
                // Uses the revenue figure computed the last time Init ran, not the figure at the
                // moment of purchase. The money chest adds it to balance and capital.
                Game.Instance.DropMoneyChest(this._goldRainRevenue);

                AppMetrica.Instance.ReportEvent("Purchase", new Dictionary<string, object> { { "requestedProduct", "GoldRain" } });

                AppMetrica.Instance.ReportEvent("Purchase:Buy:GoldRain");
                break;
            case Type.ResetTimers:
                Game.Storage.Crystals -= (uint)this._priceValue;
                // Sets the reset time of the first five super abilities to 1.
                for (int i = 0; i < 5; i++)
                {
                    Game.Storage.SaveData.SuperAbilityResetTime[i] = 1;
                }

                AppMetrica.Instance.ReportEvent("Purchase", new Dictionary<string, object> { { "requestedProduct", "ResetTimers" } });

                PanelManager.CloseAll();
                break;
            case Type.DoubleRevenue:
                Game.Storage.Crystals -= (uint)this._priceValue;
                // The end time is set to 24 hours from now, which replaces any remaining time
                // rather than adding to it.
                Game.Storage.SaveData.RevenueX2End24Hours = CoreExtensions.Now + TimeSpan.FromHours(24);
                EventManager.OnAchievementUpdate(Achievement.Type.InvestorBonus);
                AppMetrica.Instance.ReportEvent("Purchase", new Dictionary<string, object> { { "requestedProduct", "DoubleRevenue" } });

                break;
            case Type.Crystals1:
                AppMetrica.Instance.ReportEvent("Purchase", new Dictionary<string, object> { { "requestedProduct", "crystals1" } });
                print(IapManager.Instance.Controller);
                // The purchase is started through the wait panel's callback, with a new payload
                // for each attempt.
                PanelManager.WaitPanel(true, () => IapManager.Instance.Controller.InitiatePurchase("crystals1", IapManager.GenerateNewPayload()));
                break;
            case Type.Crystals2:
                AppMetrica.Instance.ReportEvent("Purchase", new Dictionary<string, object> { { "requestedProduct", "crystals2" } });

                PanelManager.WaitPanel(true, () => IapManager.Instance.Controller.InitiatePurchase("crystals2", IapManager.GenerateNewPayload()));

                break;
            case Type.Crystals3:
                AppMetrica.Instance.ReportEvent("Purchase", new Dictionary<string, object> { { "requestedProduct", "crystals3" } });

                PanelManager.WaitPanel(true, () => IapManager.Instance.Controller.InitiatePurchase("crystals3", IapManager.GenerateNewPayload()));

                break;
            case Type.Pack1:
                AppMetrica.Instance.ReportEvent("Purchase", new Dictionary<string, object> { { "requestedProduct", "pack1" } });

                PanelManager.WaitPanel(true, () => IapManager.Instance.Controller.InitiatePurchase("pack1", IapManager.GenerateNewPayload()));

                break;
            case Type.Pack2:
                AppMetrica.Instance.ReportEvent("Purchase", new Dictionary<string, object> { { "requestedProduct", "pack2" } });

                PanelManager.WaitPanel(true, () => { IapManager.Instance.Controller.InitiatePurchase("pack2", IapManager.GenerateNewPayload()); });

                break;
            case Type.Pack3:
                AppMetrica.Instance.ReportEvent("Purchase", new Dictionary<string, object> { { "requestedProduct", "pack3" } });

                PanelManager.WaitPanel(true, () => IapManager.Instance.Controller.InitiatePurchase("pack3", IapManager.GenerateNewPayload()));

                break;
            case Type.SaveBuildings:
                AppMetrica.Instance.ReportEvent("Purchase", new Dictionary<string, object> { { "requestedProduct", "save" } });

                PanelManager.WaitPanel(true, () => IapManager.Instance.Controller.InitiatePurchase("save", IapManager.GenerateNewPayload()));
                break;
            case Type.Offer:
                // Relies on _offerIdx having been set by SetOffer.
                var offer = ServerApi.Offers[this._offerIdx];

                ServerResponseOffers.Set selectedSet;
                int setIndex;
                // With several sets, each set index is added to the list as many times as its
                // weight, and one entry is drawn uniformly. For example, weights 2 and 1 give [0,
                // 0, 1], so set 0 has a 2/3 chance. At least one set needs a positive weight for
                // the list to have any entry.
                if (offer.sets.Count == 1)
                {
                    selectedSet = offer.sets[0];
                    setIndex = 0;
                }
                else
                {
                    List<int> weightedIndices = new List<int>();
                    for (int i = 0; i < offer.sets.Count; i++)
                    {
                        for (int j = 0; j < offer.sets[i].weight; j++)
                        {
                            weightedIndices.Add(i);
                        }
                    }
                    int rnd = UnityEngine.Random.Range(0, weightedIndices.Count);
                    setIndex = weightedIndices[rnd];
                    selectedSet = offer.sets[setIndex];
                }

                // These indices are stored for PerformRevenue, which reads the set index from here
                // instead of taking a parameter.
                ServerApi.PurchasingOfferIndex = this._offerIdx;
                ServerApi.PurchasingSetIndex = setIndex;

                if (offer.payment_type == ServerResponseOffers.PaymentType.money)
                {
                    // The store payload joins the offer and set ids with a semicolon. For example,
                    // offer 7 and set 3 give "7;3".
                    PanelManager.WaitPanel(true, () => IapManager.Instance.Controller.InitiatePurchase(offer.StoreIndependentId, offer.id + ";" + selectedSet.id));
                }
                else
                {
                    // Crystal offers report the purchase to the server and then grant the goods at
                    // once. The crystal cost is subtracted inside PerformRevenue, not here.
                    ServerApi.OffersBuy(offer.id, selectedSet.id, null);
                    PerformRevenue(ServerApi.Offers[ServerApi.PurchasingOfferIndex].StoreIndependentId);
                }

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        Game.Storage.Save(false);
    }

    /// <summary>
    /// Grants the goods of the chosen set of the offer whose store id matches. It closes the wait
    /// panel first, and it plays the award sound and saves at the end.
    /// </summary>
    public static void PerformRevenue(string id)
    {
        PanelManager.WaitPanel(false);
        // Find returns the first offer with this store id. The set comes from the index that Buy
        // stored, so Buy must have run before this.
        var offer = ServerApi.Offers.Find((o) => o.StoreIndependentId == id);
        var set = offer.sets[ServerApi.PurchasingSetIndex];
        if (offer.payment_type == ServerResponseOffers.PaymentType.crystals)
        {
            // Only crystal offers are charged here. Money offers need no crystal deduction.
            Game.Storage.Crystals -= (uint)offer.crystals;
        }
        foreach (var good in set.goods)
        {
            switch (good.type)
            {
                case ServerResponseOffers.PaymentType.crystals:
                    Game.Storage.Crystals += (uint)good.amount;
                    break;
                case ServerResponseOffers.PaymentType.card:
                    // Cards are looked up by the text "tech" followed by the id. For example,
                    // card_id 4 gives "tech4". Each card good raises that card's level by one and
                    // then refreshes the bonuses. Any good type other than crystals or card
                    // throws.
                    var card = Game.Instance.TechCardManager["tech" + good.card_id];
                    card.Level += 1;
                    TechCardManager.RefrashBonuses();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        SoundManager.PlayAward();
        Game.Storage.Save(false);
    }

    /// <summary>
    /// Turns this tile into the server offer at the given index and fills its title, description,
    /// price and button. A later Init only refreshes the price and the button's interactable state.
    /// </summary>
    public void SetOffer(int offerIdx)
    {
        this._id = Type.Offer;
        this._offerIdx = offerIdx;
        var offer = ServerApi.Offers[this._offerIdx];
        this._title.text = offer.title;
        this._description.text = offer.description;

        // Crystal offers show the crystal cost with the crystal icon, and the button is enabled
        // only when the balance covers it. Money offers show the store's localised price instead.
        if (offer.payment_type == ServerResponseOffers.PaymentType.crystals)
        {
            this._priceValue = offer.crystals;
            this._price.text = offer.crystals.ToString();
            this._crystal.enabled = true;
            this._button.interactable = Game.Storage.Crystals >= offer.crystals;
        }
        else
        {
            var prod = IapManager.Instance.Controller.products.WithID(offer.StoreIndependentId);
            this._price.text = prod.metadata.localizedPriceString;
            this._crystal.enabled = false;
            this._button.interactable = true;
        }
    }

    /// <summary>
    /// Returns the crystal price last stored in _priceValue, converted to uint.
    /// </summary>
    public uint GetPrice() { return (uint)this._priceValue; }
}
