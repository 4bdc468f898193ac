/*
 * Loads every tech card asset into a static ID lookup and array, and keeps the static bonus totals
 * that TechCard.ApplyBonus writes into. RefrashBonuses recomputes those totals from scratch by
 * resetting them to neutral values and reapplying every card. Buy calls it after charging crystals
 * and raising a card's level. As a component it also fills a panel: an optional laboratory list of
 * cards, plus up to five ability upgrade slots showing the next level of each ability, refreshed
 * on enable and whenever a card is bought. Static Init must run before OnEnable or Buy, which read
 * TechCards and the lookup.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class TechCardManager : MonoBehaviour
{
    /// <summary>
    /// When set, OnEnable only reloads the cards and UpdateList does nothing; on the instance
    /// ReferencesHolder points to, Init also skips applying bonuses.
    /// </summary>
    public bool NoFill;
    /// <summary>
    /// Kept in load order; the laboratory list pairs slot i with TechCards[i].
    /// </summary>
    public static TechCard[] TechCards { get; private set; }

    public LabBuyButton Prefab;

    public LaboratoryViewItem Template;

    public Transform _template;
    public BottonPanelSeparator _separatorTemplate;
    private GameObject _separator;
    /// <summary>
    /// Defaults to true, which leaves the laboratory card list unbuilt.
    /// </summary>
    public bool NoTechnologies = true;




    private static Dictionary<string, TechCard> _techCards;

    /// <summary>
    /// Throws KeyNotFoundException for an ID not loaded by Init.
    /// </summary>
    public TechCard this[string key] {
        get {
            return TechCardManager._techCards[key];
        }
    }

    /// <summary>
    /// Summed across cards, so its neutral value is 0; every other total below is a product and
    /// starts at 1.
    /// </summary>
    public static float PvpAttacksBonus;
    public static float PassiveRevenueBonus = 1;
    public static float TapRevenueBonus = 1;
    public static float AdvDurationBonus = 1;
    public static float TapCostBonus = 1;
    public static float CollectionTimeBonus = 1;
    public static float FireTimeBonus = 1;
    public static float MafiaTargetBonus = 1;
    public static float MoonBaseRevenueBonus = 1;
    public static float FeiRevenueBonus = 1;

    public static float CooldownTimeBonus = 1;
    public static float CooldownFastMoneyTimeBonus = 1;
    public static float CooldownTurboBuildingsTimeBonus = 1;
    public static float CooldownAutoClickTimeBonus = 1;
    public static float CooldownBundleChanceTimeBonus = 1;
    public static float CooldownGoldenRainTimeBonus = 1;
    public static float PriceAbilitiesAllBonus = 1;
    public static float PriceFastMoney = 1;
    public static float PriceTurboBuildings = 1;
    public static float PriceAutoClick = 1;
    public static float PriceBundleChance = 1;
    public static float PriceGoldenRain = 1;

    public static float RevenueAbilityFastMoneyBonus = 1f;
    public static float TapsAbilityAutoClickBonus = 1f;
    public static float ChanceAbilityBundleChanceBonus = 1f;
    public static float RevenueBundleSizeBonus = 1f;

    public static float FiremanPriceBonus = 1f;
    public static float MoonBasePriceBonus = 1f;

    /// <summary>
    /// Rebuilds the lookup from the Tech Cards resources folder on each call, running each card's
    /// Init so remote overrides apply; Dictionary.Add throws if two assets share an ID.
    /// </summary>
    public static void Init()
    {
        TechCard[] cards = Resources.LoadAll<TechCard>("Tech Cards");
        TechCardManager._techCards = new Dictionary<string, TechCard>(cards.Length);
        List<TechCard> techCards = new List<TechCard>(cards.Length);
        for (var i = 0; i < cards.Length; i++)
        {
            cards [i].Init ();
            TechCardManager._techCards.Add(cards[i].ID, cards[i]);
            techCards.Add(cards[i]); // Do not remove!
        }

        TechCards = techCards.ToArray();

        if (ReferencesHolder.Instance.TechCardManager.NoFill)
        {
            return;
        }

        RefrashBonuses();
    }


    /// <summary>
    /// Every upgrade step of every ability, sorted; UpdateList picks from it.
    /// </summary>
    private PlayerUpgradesView.MetaItem[] _abilitiesUpgrades;
    private PlayerUpgradeItem[] _itemObjects;
    private LaboratoryViewItem[] _labObjects;

    public PlayerUpgradeItem[] ItemObjects
    {
        get { return this._itemObjects; }
    }

    private void OnEnable()
    {
        // Buys call OnEnable again while enabled, so the handler is taken off before it is added.
        EventManager.CardBought -= this.UpdateList;
        EventManager.CardBought += this.UpdateList;

        // Static Init reloads all cards here and, if this is the instance ReferencesHolder holds,
        // leaves bonuses untouched.
        if (NoFill)
        {
            Init();
            return;
        }

        if (!NoTechnologies)
        {
            // Items are created once; later enables only refresh their contents.
            if (this._labObjects == null)
            {
                this._labObjects = new LaboratoryViewItem[TechCards.Length];
                for (int i = 0; i < TechCards.Length; i++)
                {
                    GameObject itemG = Instantiate(this.Template.gameObject);
                    itemG.transform.SetParent(this.transform);
                    itemG.transform.localScale = Vector3.one;
                    itemG.transform.SetAsLastSibling();

                    LaboratoryViewItem item = itemG.GetComponent<LaboratoryViewItem>();

                    this._labObjects[i] = item;
                }
            }

            for (int i = 0; i < TechCards.Length; i++)
            {
                TechCard card = TechCards[i];
                LaboratoryViewItem labItem = this._labObjects[i];
                labItem.Icon.sprite = card.Icon;
                labItem.Title.text = I2.Loc.LocalizationManager.GetTermTranslation(string.Format("Techcards/{0}", card.ID));
                labItem.Info.text = I2.Loc.LocalizationManager.GetTermTranslation(string.Format("Techcards/{0}/Descr", card.ID)) +
                                  Environment.NewLine + card.NextBonusesString;
                labItem.Level.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("BuildingUpgradeView/Lvl"), card.Level);
                labItem.Price.text = card.Price.ToString();
                labItem.CardId = card.ID;

                // OnEnable runs again after every buy, so old listeners are cleared here, or one
                // click would buy several times. The card variable is declared inside the loop, so
                // each button buys its own card.
                labItem.Button.onClick.RemoveAllListeners();
                labItem.Button.onClick.AddListener(() => Buy(card.ID));
                labItem.gameObject.SetActive(true);
            }
        }

        if (this._abilitiesUpgrades == null)
        {
            this.FillAbilitiesUpgrades();
        }

        this.UpdateList();
    }

    private void OnDisable()
    {
        EventManager.CardBought -= this.UpdateList;
    }

    /// <summary>
    /// Shows, in sorted order, each ability step exactly one above that ability's stored level,
    /// stopping at five. Unused slots are hidden, and the separator shows only when at least one
    /// slot is filled.
    /// </summary>
    private void UpdateList()
    {
        // Guards against calls that arrive while the panel is inactive.
        if (!this.isActiveAndEnabled)
            return;

        if (NoFill)
            return;

        int counter = 0;
        for (int i = 0; i < this._abilitiesUpgrades.Length; i++)
        {
            var metaItem = this._abilitiesUpgrades[i];
            // Type - 5 recovers AbilityId, since FillAbilitiesUpgrades stored 5 + AbilityId.
            // Example: an ability at level 2 shows only its step with UpgradeLevel 3.
            var abilityCurrentLevel = Game.Storage.SuperAbilityLevel[(int)metaItem.Type - 5];
            if (abilityCurrentLevel + 1 != metaItem.UpgradeLevel)
                continue;

            this.CreateItem(metaItem, counter);
            counter++;
            if (counter == 5)
                break;
        }

        if (counter > 0 && !this._separator.activeSelf)
        {
            this._separator.SetActive(true);
        }
        else if (counter == 0 && this._separator.activeSelf)
        {
            this._separator.SetActive(false);
        }

        for (int i = counter; i < this._itemObjects.Length; i++)
        {
            this._itemObjects[i].gameObject.SetActive(false);
        }
    }

    void CreateItem(PlayerUpgradesView.MetaItem info, int idx)
    {
        PlayerUpgradeItem item = this._itemObjects[idx].GetComponent<PlayerUpgradeItem>();
        item.Init(info, false);
    }

    /// <summary>
    /// Collects one entry per level from 1 to GetLevelsCount() - 1 for each SuperAbility found in
    /// the scene, then builds the five reusable slots once, with the separator placed before the
    /// first.
    /// </summary>
    private void FillAbilitiesUpgrades()
    {
        List<PlayerUpgradesView.MetaItem> items = new List<PlayerUpgradesView.MetaItem>(100);

        foreach (var ability in FindObjectsOfType<SuperAbility>())
        {
            PlayerUpgradesView.MetaItem metaItem;
            for (int i = 1; i < ability.Provider.GetLevelsCount(); i++)
            {
                metaItem = new PlayerUpgradesView.MetaItem
                {
                    Type = (PlayerUpgradesView.MetaItemType)(5 + ability.AbilityId),
                    Cost = ability.Provider.GetPrice(i),
                    UpgradeLevel = i,
                    Ability = ability,
                };

                items.Add(metaItem);
            }
        }

        items.Sort(PlayerUpgradesView.AbilityComparison);

        this._abilitiesUpgrades = items.ToArray();

        if (this._itemObjects == null)
        {
            RectTransform parent = (RectTransform)this.transform;

            const int itemsCount = 5;
            this._itemObjects = new PlayerUpgradeItem[itemsCount];
            for (int i = 0; i < itemsCount; i++)
            {
                GameObject item;
                if (i == 0)
                {
                    item = Instantiate(this._separatorTemplate).gameObject;
                    item.GetComponent<BottonPanelSeparator>().SetAbilities();
                    item.transform.SetParent(parent);
                    item.transform.localScale = Vector3.one;
                    item.transform.SetAsLastSibling();

                    this._separator = item;
                }

                item = Instantiate(this._template).gameObject;
                this._itemObjects[i] = item.GetComponent<PlayerUpgradeItem>();
                this._itemObjects[i].SetDelay(i);
                // Buying an ability reruns OnEnable, which refills the visible slots.
                this._itemObjects[i].OnBuyAction = this.OnEnable;
                item.transform.SetParent(parent);
                item.transform.localScale = Vector3.one;
                item.transform.SetAsLastSibling();

                RectTransform buyButtonRect = this._itemObjects[i].BuyButton.GetComponent<RectTransform>();

                GameObject abilityIcon = Instantiate(this.Prefab.gameObject);
                RectTransform abilityIconRect = abilityIcon.GetComponent<RectTransform>();
                abilityIconRect.SetParent(buyButtonRect.parent);
                abilityIconRect.localScale = Vector3.one;
                // Places the icon beside the buy button, right after it in sibling order, and
                // points it at that button.
                abilityIconRect.anchoredPosition = new Vector2(-9.51f, 0.37f);
                abilityIconRect.SetSiblingIndex(buyButtonRect.GetSiblingIndex() + 1);

                LabBuyButton labBuyButton = abilityIcon.GetComponent<LabBuyButton>();
                labBuyButton.ButtonTarget = this._itemObjects[i].BuyButton;

                item.SetActive(false);
            }
        }
    }

    private void RedrawCard(string id)
    {
    }

    /// <summary>
    /// Recomputes from scratch rather than adjusting, so repeated calls give the same totals and a
    /// level change shows up exactly.
    /// </summary>
    public static void RefrashBonuses()
    {
        PassiveRevenueBonus = 1f;
        TapRevenueBonus = 1;
        AdvDurationBonus = 1;
        TapCostBonus = 1;
        CollectionTimeBonus = 1;
        FireTimeBonus = 1;
        MafiaTargetBonus = 1;
        MoonBaseRevenueBonus = 1;
        PvpAttacksBonus = 0;
        FeiRevenueBonus = 1;

        CooldownTimeBonus = 1;
        CooldownFastMoneyTimeBonus = 1;
        CooldownTurboBuildingsTimeBonus = 1;
        CooldownAutoClickTimeBonus = 1;
        CooldownBundleChanceTimeBonus = 1;
        CooldownGoldenRainTimeBonus = 1;
        PriceAbilitiesAllBonus = 1;
        PriceFastMoney = 1;
        PriceTurboBuildings = 1;
        PriceAutoClick = 1;
        PriceBundleChance = 1;
        PriceGoldenRain = 1;

        RevenueAbilityFastMoneyBonus = 1f;
        TapsAbilityAutoClickBonus = 1f;
        ChanceAbilityBundleChanceBonus = 1f;
        RevenueBundleSizeBonus = 1f;

        FiremanPriceBonus = 1f;
        MoonBasePriceBonus = 1f;

        // Building bonuses can only be reset when a Game instance exists; without one ApplyBonuses
        // leaves them out too.
        if (Game.Instance != null)
        {
            // reset to default
            for (int i = 0; i < Game.Instance.BuildingInfos.Length; i++)
            {
                BuildingInfo info = Game.Instance.BuildingInfos[i];
                info.TechCardPriceBonus = 1f;
                info.TechCardRevenueBonus = 1f;
            }
        }

        // TechCards is null before Init, leaving only the reset.
        if (TechCards != null)
        {
            for (int i = 0; i < TechCards.Length; i++)
            {
                TechCards[i].ApplyBonuses();
            }
        }
    }

    [UsedImplicitly]
    public void Buy(string id)
    {
        // Charges the price of the current level before the level rises: a card at level 2 costs
        // its level-2 price. Then bonuses are recomputed, the panel is refreshed, and progress is
        // saved and reported.
        var price = _techCards[id].Price;
        Game.Storage.Crystals -= (uint) price;

        _techCards[id].Level++;

        RefrashBonuses();

        this.OnEnable();
        this.RedrawCard(id);
        Game.Storage.Save(false);
        EventManager.OnFireman();
        EventManager.OnMoneyChanged();
        ServerApi.Progress(false);
    }
}
