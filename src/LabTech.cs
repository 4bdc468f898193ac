/*
 * A ScriptableObject asset pairing an id and icon with a list of bonuses, each turning a base
 * multiplier into a level-scaled value. The level scale grows linearly, faster for gold. Revenue,
 * passive, tap and ad-duration bonuses multiply by the scale, while price and cooldown bonuses
 * divide by it, so they shrink as level rises.
 */
using UnityEngine;

public class LabTech : ScriptableObject{
    [SerializeField] private string _id;
    [SerializeField] private Sprite _icon;
    /// <summary>
    /// Starts with a single slot, so a new asset shows one bonus entry.
    /// </summary>
    [SerializeField] private Bonus[] _bonuses = new Bonus[1];

    [System.Serializable]
    public class Bonus{
        public BonusType BonusType;
        public float Multiplier;

        public float GetMultiplier(int lvl, bool isGold){
            // Level 0 is treated as level 1, giving a scale of exactly 1 and the raw Multiplier.
            if (lvl == 0) lvl = 1;
            float levelScale;
            if (isGold){
                // Gold adds 0.5 per level above 1: level 3 gives 1 + 2 * 0.5 = 2.0, against 1.4 on
                // the regular path below.
                levelScale = 1f + ((lvl - 1) * 0.5f);
            }else{
                levelScale = 1f + ((lvl - 1) * 0.2f);
            }
            
            switch (BonusType){
                case BonusType.RevenueAll:
                case BonusType.RevenueCourierService:
                case BonusType.RevenueSupermarket:
                case BonusType.RevenuePublishing:
                case BonusType.RevenueHotel:
                case BonusType.RevenueFactory:
                case BonusType.RevenueTv:
                case BonusType.RevenueBank:
                case BonusType.RevenueCasino:
                case BonusType.RevenueOil:
                case BonusType.RevenueIt:
                    return Multiplier * levelScale;
                
                case BonusType.PriceAll:
                case BonusType.PriceCourierService:
                case BonusType.PriceSupermarket:
                case BonusType.PricePublishing:
                case BonusType.PriceHotel:
                case BonusType.PriceFactory:
                case BonusType.PriceTv:
                case BonusType.PriceBank:
                case BonusType.PriceCasino:
                case BonusType.PriceOil:
                case BonusType.PriceIt:
                    // With Multiplier 2 at regular level 3, a price bonus returns 2 / 1.4 ≈ 1.43,
                    // where a revenue bonus returns 2.8.
                    return Multiplier / levelScale;

                case BonusType.PassiveRevenue:
                case BonusType.TapRevenue:
                case BonusType.AdvDuration:
                    return Multiplier * levelScale;

                case BonusType.CooldownTime:
                    return Multiplier / levelScale;
                    
                default:
                    // Thrown for any integer cast to BonusType that no case lists.
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Per-business types use 0–9 for revenue and 10–19 for price, the "All" types are negative,
    /// and bonuses not tied to one business start at 100.
    /// </summary>
    public enum BonusType{
        RevenueAll = -1,
        RevenueCourierService = 0,
        RevenueSupermarket = 1,
        RevenuePublishing = 2,
        RevenueHotel = 3,
        RevenueFactory = 4,
        RevenueTv = 5,
        RevenueBank = 6,
        RevenueCasino = 7,
        RevenueOil = 8,
        RevenueIt = 9,
        
        PriceAll = -2,
        PriceCourierService = 10,
        PriceSupermarket = 11,
        PricePublishing = 12,
        PriceHotel = 13,
        PriceFactory = 14,
        PriceTv = 15,
        PriceBank = 16,
        PriceCasino = 17,
        PriceOil = 18,
        PriceIt = 19,
        
        PassiveRevenue = 100,
        TapRevenue = 101,
        CooldownTime = 102,
        AdvDuration = 103
    }
}
