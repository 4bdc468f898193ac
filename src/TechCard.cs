/*
 * Describes a purchasable tech card as an asset: base price, level cap, gold flag, icon and a list
 * of bonuses, while the card's current level is kept in save data under its ID. Init can replace
 * price, bonuses and limit from a remote override entry with the same ID. GetMultiplier turns a
 * bonus's base value and a level into a factor by adding or subtracting per-level steps from the
 * game defaults. ApplyBonuses folds those factors into per-building fields and into static fields
 * of TechCardManager. Because ApplyBonus multiplies into those totals, they must be reset before
 * each pass, as TechCardManager.RefrashBonuses does.
 */
using System;
using I2.Loc;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class TechCard : ScriptableObject
{
    /// <summary>
    /// One effect of a card: which value it changes and its base factor at level 1; the growth per
    /// level comes from the game defaults, not from this object.
    /// </summary>
    [Serializable]
    public class Bonus
    {
        public BonusType BonusType;
        public float Multiplier;

        public Bonus()
        {
        }

        /// <summary>
        /// Starts from Multiplier and walks the step table for levels 2 up to lvl: a base above 1
        /// grows by the up steps, and a base of 1 or less shrinks by the down steps, with gold
        /// cards using their own tables. Example with up steps 0.1 and 0.05: base 1.2 at level 3
        /// gives 1.2 + 0.1 + 0.05 = 1.35, while at level 1 or 0 it stays 1.2.
        /// </summary>
        public float GetMultiplier(int lvl, bool isGold)
        {
            if (lvl == 0)
                lvl = 1; // avoid multiplier to become 0;
            var mult = Multiplier;
            if (Multiplier > 1)
            {
                var steps = isGold ? Game.Storage.Defaults.CardProgressionGoldUp : Game.Storage.Defaults.CardProgressionSimpleUp;
                // Level 1 uses no steps, so steps[i] is the change from level i+1 to level i+2.
                lvl--;
                // Clamps to the table length so the loop never reads past it; higher levels keep
                // the sum of all steps.
                if (lvl > steps.Length)
                    lvl = steps.Length;
                for (int i = 0; i < lvl; i++)
                    mult += steps[i];
            }
            else
            {
                // A base of exactly 1 lands here, so such a bonus can only fall below 1 as it
                // levels.
                var steps = isGold ? Game.Storage.Defaults.CardProgressionGoldDown : Game.Storage.Defaults.CardProgressionSimpleDown;
                lvl--;
                if (lvl > steps.Length)
                    lvl = steps.Length;
                for (int i = 0; i < lvl; i++)
                    mult -= steps[i];
            }
            return mult;
        }

        /// <summary>
        /// Scales linearly with level: the factor grows by 0.5 per level for gold cards and by 0.15
        /// for others, and is then multiplied into gains or divided into costs. Example: a plain
        /// card at level 3 has factor 1.3, so a revenue base of 1.2 gives 1.56 and a price base of
        /// 0.9 gives about 0.692.
        /// </summary>
        public float GetMultiplierOld(int lvl, bool isGold)
        {
            if (lvl == 0)
                lvl = 1; // avoid multiplier to become 0;
            float multiplier;
            if (isGold)
            {
                multiplier = 1f + (lvl - 1) * 0.5f;
            }
            else
            {
                multiplier = 1f + (lvl - 1) * 0.15f;
            }
            // Revenue, duration and chance types multiply so they rise with level; price,
            // cooldown, time and mafia types divide so they fall.
            switch (BonusType)
            {
                case BonusType.RevenueAll:
                case BonusType.RevenueDeliveryService:
                case BonusType.RevenueTradeCenter:
                case BonusType.RevenueHotel:
                case BonusType.RevenueFactory:
                case BonusType.RevenueTv:
                case BonusType.RevenueBank:
                case BonusType.RevenueAirport:
                case BonusType.RevenueCasino:
                case BonusType.RevenueOil:
                case BonusType.RevenueIt:
                    return Multiplier * multiplier;
                case BonusType.PriceAll:
                case BonusType.PriceDeliveryService:
                case BonusType.PriceTradeCenter:
                case BonusType.PriceHotel:
                case BonusType.PriceFactory:
                case BonusType.PriceTv:
                case BonusType.PriceBank:
                case BonusType.PriceAirport:
                case BonusType.PriceCasino:
                case BonusType.PriceOil:
                case BonusType.PriceIt:
                    return Multiplier / multiplier;
                case BonusType.PassiveRevenue:
                case BonusType.TapRevenue:
                case BonusType.AdvDuration:
                case BonusType.RevenueMoonBase:
                case BonusType.FeiRevenue:
                    return Multiplier * multiplier;
                case BonusType.CooldownTime:
                case BonusType.TapCost:
                case BonusType.CollectionTime:
                case BonusType.FastFiremans:
                case BonusType.WeakMafia:
                    return Multiplier / multiplier;
                // Grows with the level itself and ignores the gold flag: base 1 at level 3 gives
                // 3.
                case BonusType.MorePvpAttacks:
                    return Multiplier * lvl;
                case BonusType.PriceAbilityAll:
                case BonusType.PriceAbilityFastMoney:
                case BonusType.PriceAbilityTurboBuildings:
                case BonusType.PriceAbilityAutoClick:
                case BonusType.PriceAbilityBundleChance:
                case BonusType.PriceAbilityGoldenRain:
                    return Multiplier / multiplier;
                case BonusType.CooldownAbilityFastMoney:
                case BonusType.CooldownAbilityTurboBuildings:
                case BonusType.CooldownAbilityAutoClick:
                case BonusType.CooldownAbilityBundleChance:
                case BonusType.CooldownAbilityGoldenRain:
                    return Multiplier / multiplier;
                case BonusType.RevenueAbilityFastMoney:
                case BonusType.TapsAbilityAutoClick:
                case BonusType.ChanceAbilityBundleChance:
                case BonusType.RevenueBundleSizeChance:
                    return Multiplier * multiplier;
                case BonusType.FiremanPrice:
                case BonusType.MoonBasePrice:
                    return Multiplier / multiplier;
                default:
                    // Reached for any value that is not a named member, such as an integer cast to
                    // BonusType.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// The numbers carry meaning: Revenue types 0 to 9 are building indexes, Price types 10 to 19
    /// are the same index plus 10, and the -1 to -3 members cover all buildings or abilities.
    /// ApplyBonus also treats every value below PassiveRevenue (100) as needing a city. Renumbering
    /// a member changes which building it reaches or whether it is skipped off the city.
    /// </summary>
    public enum BonusType
    {
        RevenueAll = -1,
        RevenueDeliveryService = 0,
        RevenueTradeCenter = 1,
        RevenueHotel = 2,
        RevenueFactory = 3,
        RevenueTv = 4,
        RevenueBank = 5,
        RevenueAirport = 6,
        RevenueCasino = 7,
        RevenueOil = 8,
        RevenueIt = 9,
        PriceAll = -2,
        PriceDeliveryService = 10,
        PriceTradeCenter = 11,
        PriceHotel = 12,
        PriceFactory = 13,
        PriceTv = 14,
        PriceBank = 15,
        PriceAirport = 16,
        PriceCasino = 17,
        PriceOil = 18,
        PriceIt = 19,
        PassiveRevenue = 100,
        TapRevenue = 101,
        AdvDuration = 103,
        TapCost = 104,
        CollectionTime = 105,
        FastFiremans = 106,
        WeakMafia = 107,
        MorePvpAttacks = 108,
        RevenueMoonBase = 109,
        FeiRevenue = 110,
        PriceAbilityAll = -3,
        PriceAbilityFastMoney = 20,
        PriceAbilityTurboBuildings = 21,
        PriceAbilityAutoClick = 22,
        PriceAbilityBundleChance = 23,
        PriceAbilityGoldenRain = 24,
        CooldownTime = 102,
        CooldownAbilityFastMoney = 30,
        CooldownAbilityTurboBuildings = 31,
        CooldownAbilityAutoClick = 32,
        CooldownAbilityBundleChance = 33,
        CooldownAbilityGoldenRain = 34,
        RevenueAbilityFastMoney = 111,
        TapsAbilityAutoClick = 112,
        ChanceAbilityBundleChance = 113,
        RevenueBundleSizeChance = 114,
        FiremanPrice = 115,
        MoonBasePrice = 116,
    }

    /// <summary>
    /// Key for the level in save data and for TechCardManager's lookup table, so each card needs
    /// its own ID.
    /// </summary>
    [SerializeField] private string _id;

    public string ID
    {
        get { return this._id; }
        set { this._id = value; }
    }

    [SerializeField] bool _isGold;

    [SerializeField] private float _chance;
    [SerializeField] private int _price;

    [SerializeField] private Sprite _icon;

    /// <summary>
    /// Highest level the card may reach; 0 means uncapped.
    /// </summary>
    [SerializeField] private int _limit = 0;
    [SerializeField] private bool _isActive = true;


    /// <summary>
    /// Applied and displayed together; each is scaled by this card's level and gold flag.
    /// </summary>
    [SerializeField] private Bonus[] _bonuses = new Bonus[1];

    /// <summary>
    /// Base price at level 0; Price scales it by the card's level.
    /// </summary>
    [JsonIgnore]
    public int JsonPrice {
        get => this._price;
        set => this._price = value;
    }

    public float Chance {
        get => this._chance;
        set => this._chance = value;
    }

    public Bonus[] JsonBonuses
    {
        get => this._bonuses;
        set => this._bonuses = value;
    }

    public int JsonLimit
    {
        get => this._limit;
        set => this._limit = value;
    }

    [JsonIgnore]
    public Image CachedImage { get; set; }

    [JsonIgnore]
    public bool Available {
        get {
            // A card counts as owned once save data has any entry for its ID, even one holding 0.
            return Game.Storage.SaveData.AvailableTechCards.ContainsKey(this._id);
        }
    }

    [JsonIgnore]
    public int Level {
        get {
            // A missing entry reads as level 0, which GetMultiplier treats as level 1.
            if (!Game.Storage.SaveData.AvailableTechCards.ContainsKey(this._id))
            {
                return 0;
            }

            return Game.Storage.SaveData.AvailableTechCards[this._id];
        }
        set {
            // Levels above JsonLimit are silently dropped; a limit of 0 means no cap. The stored
            // byte wraps for values over 255.
            if (this.JsonLimit > 0 && value > this.JsonLimit)
            {
                return;
            }

            Game.Storage.SaveData.AvailableTechCards[this._id] = ((byte)value);
        }
    }

    [JsonIgnore]
    public bool IsActive => _isActive;

    [JsonIgnore]
    public int Price {
        // Multiplies the base price by TechCardPriceFactor once per level, then truncates.
        // Example: base 100, factor 1.5, level 2 gives 100 × 1.5 × 1.5 = 225; level 0 gives the
        // base price.
        get {
            var priceF = (float)this._price;
            for (int i = 0; i < this.Level; i++)
            {
                priceF *= Game.Storage.Defaults.TechCardPriceFactor;
            }

            return (int)priceF;
        }
    }


    [JsonIgnore]
    public Sprite Icon => _icon;

    public bool IsGold {
        get => this._isGold;
        set => this._isGold = value;
    }

    [JsonIgnore]
    public string BonusesString {
        // Builds one bullet line per bonus for the current level: the translated term
        // Techcards/Bonuses/<BonusType name>, then the value to at most three decimals. The value
        // is prefixed with + for extra PvP attacks and x for the rest, e.g. x1.35. Lines are
        // joined with newlines, and none trails the last.
        get {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(50);
            for (int i = 0; i < this._bonuses.Length; i++)
            {
                builder.AppendFormat("• {0} <b><color=#558B0EFF>{2}{1:0.###}</color></b>",
                                     I2.Loc.LocalizationManager.GetTermTranslation (string.Format ("Techcards/Bonuses/{0}", this._bonuses [i].BonusType)),
                                     this._bonuses [i].GetMultiplier (this.Level, IsGold),
                                     this._bonuses[i].BonusType == BonusType.MorePvpAttacks ? "+" : "x");
                if (i + 1 < this._bonuses.Length)
                    builder.Append ("\n");
            }

            return builder.ToString();
        }
    }

    [JsonIgnore]
    public string NextBonusesString
    {
        get
        {
            // Previews the next level, or the current one at the cap. With limit 5, level 3 shows
            // level 4 and level 5 shows level 5; a limit of 0 always shows level + 1.
            int lvl = Level + 1;
            if (JsonLimit > 0 && Level >= JsonLimit)
                lvl = Level;
            System.Text.StringBuilder builder = new System.Text.StringBuilder(50);
            for (int i = 0; i < this._bonuses.Length; i++)
            {
                builder.AppendFormat("• {0} <b><color=#558B0EFF>{2}{1:0.###}</color></b>",
                    LocalizationManager.GetTermTranslation(string.Format("Techcards/Bonuses/{0}", this._bonuses[i].BonusType)),
                    this._bonuses[i].GetMultiplier(lvl, IsGold),
                    this._bonuses[i].BonusType == BonusType.MorePvpAttacks ? "+" : "x");
                if (i + 1 < this._bonuses.Length)
                    builder.Append("\n");
            }

            return builder.ToString();
        }
    }


    /// <summary>
    /// Does nothing unless remote overrides are active and list cards. The first remote card whose
    /// ID matches replaces price, bonuses and limit; gold flag, chance and icon stay as in the
    /// asset.
    /// </summary>
    public void Init()
    {
        if (!RemoteParametersOverride.Active)
            return;

        if (RemoteParametersOverride.Instance.CommonInfo_Tech.Cards == null || RemoteParametersOverride.Instance.CommonInfo_Tech.Cards.Length == 0)
            return;

        for (int i = 0; i < RemoteParametersOverride.Instance.CommonInfo_Tech.Cards.Length; i++)
        {
            var remoteCard = RemoteParametersOverride.Instance.CommonInfo_Tech.Cards[i];
            if (remoteCard.ID != this.ID)
                continue;

            this._price = remoteCard.JsonPrice;
            this._bonuses = remoteCard.JsonBonuses;
            this._limit = remoteCard.JsonLimit;
            break;
        }
    }

    /// <summary>
    /// Unowned cards add nothing. Each bonus multiplies into shared totals (PvP attacks add), so
    /// calling this twice without a reset stacks the effect.
    /// </summary>
    public void ApplyBonuses()
    {
        if (!this.Available)
            return;

        for (var i = 0; i < this._bonuses.Length; i++)
        {
            ApplyBonus(this._bonuses[i]);
        }
    }

    /// <summary>
    /// Routes one bonus to the value it changes, scaled by this card's current level. Values stack
    /// across cards by multiplication: two cards giving 1.2 and 1.1 to the same building's revenue
    /// leave it at 1.32. The city check compares numbers, so it also holds back PriceAbilityAll and
    /// the ability price and cooldown types, which are all below 100.
    /// </summary>
    private void ApplyBonus(Bonus bonus)
    {
        // Off the city (the map, the moon) there are no buildings: their bonuses are left to the city,
        // which computes them again when it loads.
        if (Game.Instance == null && bonus.BonusType < BonusType.PassiveRevenue)
            return;

        int buildingIndex;
        switch (bonus.BonusType)
        {
            case BonusType.RevenueAll:
                for (int i = 0; i < Game.Instance.BuildingInfos.Length; i++)
                {
                    Game.Instance.BuildingInfos[i].TechCardRevenueBonus *= bonus.GetMultiplier(this.Level, IsGold);
                }

                break;
            case BonusType.RevenueDeliveryService:
            case BonusType.RevenueTradeCenter:
            case BonusType.RevenueHotel:
            case BonusType.RevenueFactory:
            case BonusType.RevenueTv:
            case BonusType.RevenueBank:
            case BonusType.RevenueAirport:
            case BonusType.RevenueCasino:
            case BonusType.RevenueOil:
            case BonusType.RevenueIt:
                // The enum value is the building index: RevenueHotel (2) changes BuildingInfos[2].
                buildingIndex = (int)bonus.BonusType;
                Game.Instance.BuildingInfos[buildingIndex].TechCardRevenueBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.PriceAll:
                for (int i = 0; i < Game.Instance.BuildingInfos.Length; i++)
                {
                    Game.Instance.BuildingInfos[i].TechCardPriceBonus *= bonus.GetMultiplier(Level, IsGold);
                }

                break;
            case BonusType.PriceDeliveryService:
            case BonusType.PriceTradeCenter:
            case BonusType.PriceHotel:
            case BonusType.PriceFactory:
            case BonusType.PriceTv:
            case BonusType.PriceBank:
            case BonusType.PriceAirport:
            case BonusType.PriceCasino:
            case BonusType.PriceOil:
            case BonusType.PriceIt:
                // Price types sit 10 above their building: PriceHotel (12) changes
                // BuildingInfos[2].
                buildingIndex = (int)bonus.BonusType - 10;
                Game.Instance.BuildingInfos[buildingIndex].TechCardPriceBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.PassiveRevenue:
                TechCardManager.PassiveRevenueBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.TapRevenue:
                TechCardManager.TapRevenueBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.CooldownTime:
                TechCardManager.CooldownTimeBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.AdvDuration:
                TechCardManager.AdvDurationBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.CollectionTime:
                TechCardManager.CollectionTimeBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.TapCost:
                TechCardManager.TapCostBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.FastFiremans:
                TechCardManager.FireTimeBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.WeakMafia:
                TechCardManager.MafiaTargetBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.MorePvpAttacks:
                // Added rather than multiplied, starting from 0 after RefrashBonuses: two cards
                // giving 1 and 2 extra attacks total 3.
                TechCardManager.PvpAttacksBonus += bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.RevenueMoonBase:
                TechCardManager.MoonBaseRevenueBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.FeiRevenue:
                TechCardManager.FeiRevenueBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.PriceAbilityAll:
                TechCardManager.PriceAbilitiesAllBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.PriceAbilityFastMoney:
                TechCardManager.PriceFastMoney *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.PriceAbilityTurboBuildings:
                TechCardManager.PriceTurboBuildings *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.PriceAbilityAutoClick:
                TechCardManager.PriceAutoClick *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.PriceAbilityBundleChance:
                TechCardManager.PriceBundleChance *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.PriceAbilityGoldenRain:
                TechCardManager.PriceGoldenRain *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.CooldownAbilityFastMoney:
                TechCardManager.CooldownFastMoneyTimeBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.CooldownAbilityTurboBuildings:
                TechCardManager.CooldownTurboBuildingsTimeBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.CooldownAbilityAutoClick:
                TechCardManager.CooldownAutoClickTimeBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.CooldownAbilityBundleChance:
                TechCardManager.CooldownBundleChanceTimeBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.CooldownAbilityGoldenRain:
                TechCardManager.CooldownGoldenRainTimeBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.RevenueAbilityFastMoney:
                TechCardManager.RevenueAbilityFastMoneyBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.TapsAbilityAutoClick:
                TechCardManager.TapsAbilityAutoClickBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.ChanceAbilityBundleChance:
                TechCardManager.ChanceAbilityBundleChanceBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.RevenueBundleSizeChance:
                TechCardManager.RevenueBundleSizeBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.FiremanPrice:
                TechCardManager.FiremanPriceBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            case BonusType.MoonBasePrice:
                TechCardManager.MoonBasePriceBonus *= bonus.GetMultiplier(this.Level, IsGold);
                break;
            default:
                // An unknown type throws here, so the card's later bonuses and any later cards in
                // the same refresh are not applied.
                throw new ArgumentOutOfRangeException();
        }
    }
}
