/// <summary>
/// What a council law changes. 0..9 raise one building's revenue (0 is the building with Idx 1), 10..19 cut one
/// building's collection time (10 is Idx 1); the named kinds lie outside those ranges.
/// </summary>
public enum LawBonusType
{
    RevenueAll = 20,
    CollectionTimeAll = 21,
    DecreaseFireChance = 22,
    SuperAbilityCooldownTime = 23
}
