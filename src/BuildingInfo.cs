/*
 * Holds one building's balance settings and computes its economy from the saved per-building
 * state, which is looked up by _id in the save data. Init must run first: it clears the cost
 * cache, applies any remote override, builds both upgrade providers, replaces this building's
 * saved state with a fresh one and subscribes to the logic tick. RecalcRpcInit then seeds the
 * revenue cache. Revenue per collection is grown level by level in LastRPC and cached in
 * _lastRpc/_lastRps, and base costs are cached per level in _costCache. GetRevenueForTime adds ad,
 * 24-hour and turbo boosts by how much each overlaps the collection window, then rounds the total.
 * An abstract ability provider closes the file.
 */
using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;

public class BuildingInfo : ScriptableObject, IParametersOverride
{
    /// <summary>
    /// A level threshold: from FromLevel on, Coef is subtracted from _revenueMult when revenue
    /// grows to the next level.
    /// </summary>
    [Serializable]
    public class CoefM
    {
        public int FromLevel;
        public float Coef;
    }

    /// <summary>
    /// GetRevenuePerSecond multiplies by this directly. GetRevenueForTime adds only the extra
    /// (multiplier - 1) for the seconds the ad boost overlaps.
    /// </summary>
    public const int AdvRevenueX2Multiplier = 2;
    /// <summary>
    /// Every revenue figure from GetRevenuePerSecond is multiplied by this. A float property starts
    /// at 0, so it has to be assigned before revenue is read.
    /// </summary>
    public float TechCardRevenueBonus { get; set; }
    /// <summary>
    /// Multiplies every price from GetBuildingPrice, so it also has to be assigned before prices
    /// are read.
    /// </summary>
    public float TechCardPriceBonus { get; set; }

    /// <summary>
    /// Static, so one value is shared by all buildings. Init resets it to 1, and it applies only
    /// when GetRevenuePerSecond is called without ignoreTurbo.
    /// </summary>
    public static int TurboMultiplier { get; set; }

    /// <summary>
    /// Lives in save data, so the ad boost end survives reloads. A default DateTime means no boost,
    /// which GetRevenueForTime tests with Year &gt; 1900.
    /// </summary>
    public static DateTime AdvRevenueX2End
    {
        get { return Game.Storage.SaveData.AdvRevenueX2End; }
        set { Game.Storage.SaveData.AdvRevenueX2End = value; }
    }

    public static DateTime Revenue24HoursX2End
    {
        get { return Game.Storage.SaveData.RevenueX2End24Hours; }
        set { Game.Storage.SaveData.RevenueX2End24Hours = value; }
    }
    /// <summary>
    /// Active only while the remaining time lies between 0 and Investor.AdvRevenueDuration. If more
    /// than the full duration remains, the boost reports inactive. If the excess is over two
    /// minutes, the stored end is also cleared. For example, with a 30-minute duration an end 31
    /// minutes ahead gives false but is kept, while one 33 minutes ahead is reset.
    /// </summary>
    public static bool AdvRevenueX2
    {
        get
        {
            var remain = AdvRevenueX2End - CoreExtensions.Now;
            if (remain.TotalSeconds < 0) return false;
            if (remain > Investor.AdvRevenueDuration)
            {
                if (remain > Investor.AdvRevenueDuration + TimeSpan.FromMinutes(2))
                    AdvRevenueX2End = new DateTime();
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// False once now has passed the end. If more than one day still remains, the stored end is
    /// cleared and the boost reports inactive; unlike the ad boost, there is no grace margin.
    /// </summary>
    public static bool Revenue24HoursX2
    {
        get
        {
            var remain = CoreExtensions.Now - Game.Storage.SaveData.RevenueX2End24Hours;
            if (remain.TotalSeconds > 0) return false;
            if (CoreExtensions.Now < Game.Storage.SaveData.RevenueX2End24Hours - TimeSpan.FromDays(1))
            {
                Game.Storage.SaveData.RevenueX2End24Hours = new DateTime();
                return false;
            }
            return true;
        }
    }

    [SerializeField] private CoefM[] _coefMs;

    /// <summary>
    /// Scans from the last entry backwards and returns the first entry whose FromLevel is reached,
    /// so the table is expected in ascending FromLevel order. It returns 0 when there is no table
    /// or the level is below every threshold.
    /// </summary>
    private float GetCoefM(int lvl)
    {
        if (_coefMs == null || _coefMs.Length == 0) return 0;
        
        for (int i = _coefMs.Length - 1; i >= 0; i--)
        {
            if (lvl >= _coefMs[i].FromLevel)
                return _coefMs[i].Coef;
        }
        return 0;
    }

    [SerializeField, Tooltip("Используется только для серилизации")]
    private string _id;

    [SerializeField] private string _name;

    /// <summary>
    /// Collection time in seconds at base level 1; CollectionTime halves it for each later base
    /// level.
    /// </summary>
    [Header("Время сбора")]

    [SerializeField] private int _defaultCollectionTime;
    

    /// <summary>
    /// Prices are stored as mantissa times 10^order so that large values fit in the inspector;
    /// DefaultCost rebuilds them.
    /// </summary>
    [Header("Настройки баланса")]

    [Tooltip("Мантисса числа")]
    [SerializeField] private ulong _defaultPriceMantissa;
    [Tooltip("Степень числа 10^x")]
    [SerializeField] private uint _defaultPriceOrder;
    /// <summary>
    /// Revenue per collection at level 1, built the same way by StartRpc.
    /// </summary>
    [SerializeField] private ulong _startRPC_Mantissa;
    [SerializeField] private uint _startRPC_Order;
    /// <summary>
    /// Per-level growth rate: each level multiplies revenue per collection by 1 + _revenueMult -
    /// GetCoefM(level).
    /// </summary>
    [SerializeField] private float _revenueMult;

    /// <summary>
    /// Shared incremental cache: revenue per collection, the level it belongs to, and revenue per
    /// second. RecalcRpcInit must seed it before LastRPC walks forward from it.
    /// </summary>
    private BigNumber.FastBigNumber _lastRpc;
    private int _lastRpcLevel;
    private BigNumber.FastBigNumber _lastRps;

    /// <summary>
    /// Multiplies the mantissa by ten order times, e.g. mantissa 15 and order 3 give 15000.
    /// </summary>
    private BigNumber.FastBigNumber StartRpc
    {
        get
        {
            BigNumber.FastBigNumber result = _startRPC_Mantissa;
            BigNumber.FastBigNumber ten = 10;
            if (_startRPC_Order > 0)
                for (int i = 0; i < _startRPC_Order; i++)
                {
                    result *= ten;
                }
            return result;
        }
    }

    private BigNumber.FastBigNumber DefaultCost()
    {
        BigNumber.FastBigNumber result = _defaultPriceMantissa;
        BigNumber.FastBigNumber ten = 10;
        if (_defaultPriceOrder > 0)
            for (int i = 0; i < _defaultPriceOrder; i++)
            {
                result *= ten;
            }
        return result;
    }

    /// <summary>
    /// Returns the cached value when the level matches. For a lower level it restarts from StartRpc
    /// at level 1. It then steps one level at a time up to lvl, so moving upward reuses earlier
    /// work. Per-second values divide by the current CollectionTime, which depends on the
    /// building's current Level and any active law, not on lvl.
    /// </summary>
    private BigNumber.FastBigNumber LastRPC(int lvl = -1)
    {
        if (lvl < 0) lvl = Level;
        if (_lastRpcLevel == lvl) return _lastRpc;
        if (_lastRpcLevel > lvl)
        {
            _lastRpc = StartRpc;
            _lastRps = _lastRpc / (int)CollectionTime;
            _lastRpcLevel = 1;
        }
        for (int i = _lastRpcLevel + 1; i <= lvl; i++)
        {
            // Growth for level i; a CoefM entry reduces the step from its FromLevel onwards.
            _lastRpc = _lastRpc.Multiply(1.0f + (_revenueMult - GetCoefM(i)));
            BigNumber.FastBigNumber rps = _lastRpc / (int)CollectionTime;
            // Makes every level raise revenue per second by at least one. For example, with
            // CollectionTime 10 and rpc 100 (rps 10), if the next level's rps still comes out as
            // 10, rps becomes 11 and rpc becomes 110.
            if (rps == _lastRps)
            {
                _lastRps = _lastRps + 1;
                _lastRpc = _lastRps * (int)CollectionTime;
            }
            else
            {
                _lastRps = rps;
            }
        }

        // Stores the level so the next call for the same level returns without work.
        _lastRpcLevel = lvl;
        return _lastRpc;
    }

    /// <summary>
    /// Each level's base cost is the previous level's cost times 3 * _costMult.
    /// </summary>
    [SerializeField] private float _costMult;

    /// <summary>
    /// Index is the level, and entry 0 is DefaultCost. Init clears this list so cost parameters
    /// changed by an override take effect.
    /// </summary>
    private List<BigNumber.FastBigNumber> _costCache = new List<BigNumber.FastBigNumber>(200);

    /// <summary>
    /// Extends the cache only as far as lvl and returns its last entry, which then sits at index
    /// lvl. For example, DefaultCost 100 with _costMult 0.4 (factor 1.2) gives 120 at level 1 and
    /// 144 at level 2.
    /// </summary>
    private BigNumber.FastBigNumber BaseCost(int lvl)
    {
        if (_costCache != null && _costCache.Count > lvl)
            return _costCache[lvl];
        if (_costCache == null) _costCache = new List<BigNumber.FastBigNumber>(200);
        if (_costCache.Count == 0)
            _costCache.Add(DefaultCost());
        for (int i = _costCache.Count; i <= lvl; i++)
        {
            BigNumber.FastBigNumber last = _costCache[i - 1].Multiply(3f * _costMult);
            _costCache.Add(last);
        }

        return _costCache[_costCache.Count - 1];
    }

    public int Idx { get; set; }

    /// <summary>
    /// Looked up by _id in the save dictionary on every access; Init creates the entry.
    /// </summary>
    public Storage.Data.BuildingState State
    {
        get { return Game.Storage.SaveData.BuildingStates[_id]; }
    }

    public SkeletonRenderer LevelAnimation()
    {
        return _levelAnimation;
    }

    public BigNumber.FastBigNumber LastMafiaTarget
    {
        get { return State.LastMafiaTarget; }
        set { State.LastMafiaTarget = value; }
    }

    public int LastMafiaLevel
    {
        get { return State.LastMafiaTargetBaseLevel; }
        set { State.LastMafiaTargetBaseLevel = value; }
    }

    public SkeletonRenderer CachedLevelAnimation { get; private set; }
    public GameObject CachedLock { get; private set; }
    public GameObject CachedLevelAnimationGameObject { get; private set; }
    public Transform CachedLevelAnimationTransform { get; private set; }

    public string BuildingName
    {
        get { return _name; }
    }

    [Header("Настройки графики")] [Space] [SerializeField] private Sprite _upgradeImage;

    public Sprite UpgradeImage
    {
        get { return _upgradeImage; }
    }

    public float DefaultCollectTime
    {
        get { return _defaultCollectionTime; }
    }

    /// <summary>
    /// FormerlySerializedAs lets Unity load values that existing assets stored under the old field
    /// name.
    /// </summary>
    [SerializeField] [FormerlySerializedAs("_autocollectPrice")] private ulong _autocollectPriceMantissa;

    [SerializeField] private uint _autocollectPriceOrder;

    /// <summary>
    /// Rebuilt from mantissa and order the same way as DefaultCost.
    /// </summary>
    public BigNumber.FastBigNumber GetAutoCollectPrice()
    {
        BigNumber.FastBigNumber result = _autocollectPriceMantissa;
        BigNumber.FastBigNumber ten = 10;
        if (_autocollectPriceOrder > 0)
            for (int i = 0; i < _autocollectPriceOrder; i++)
            {
                result *= ten;
            }
        return result;
    }

    public bool Autocollect
    {
        get
        {
            return State.AutoCollect;
        }
        set
        {
            State.AutoCollect = value;
        }
    }

    /// <summary>
    /// A law's multiplier applies when its bonus type is CollectionTimeAll, or when its numeric
    /// value minus 10 equals this building's zero-based index (Idx - 1). The law must also not have
    /// ended, compared in UTC. At base level 1 the result is not rounded or clamped. Above that,
    /// the default time is halved for each base level, floored and kept at 1 or more. For example,
    /// a default of 60 at base level 3 gives 15 before bonuses.
    /// </summary>
    public float CollectionTime
    {
        get
        {
            float multiplier = 1;
            if (Game.Storage.SaveData.CurrentLaw != null)
            {
                if (Game.Storage.SaveData.CurrentLaw.BonusType == LawBonusType.CollectionTimeAll ||
                    (int) Game.Storage.SaveData.CurrentLaw.BonusType - 10 == (Idx - 1))
                {
                    if (Game.Storage.SaveData.CurrentLaw.EndTime >= CoreExtensions.Now.ToUniversalTime())
                    {
                        multiplier = Game.Storage.SaveData.CurrentLaw.Value;
                    }
                }
            }
            if (BaseLevel <= 1)
                return _defaultCollectionTime *
                       TechCardManager.CollectionTimeBonus * multiplier;

            return Mathf.Max(1,
                Mathf.Floor(_defaultCollectionTime / Mathf.Pow(2, BaseLevel - 1) *
                            TechCardManager.CollectionTimeBonus * multiplier));
        }
    }

    public int BaseLevel
    {
        get { return GetBaseLevelFromLevel(Level); }
    }

    /// <summary>
    /// Levels 0-74 map in steps of 25 to base levels 1-3, levels 75-99 stay at 3, and from 100 each
    /// hundred adds one (100 gives 4, 200 gives 5). Base level 3 therefore spans levels 50-99.
    /// </summary>
    public static int GetBaseLevelFromLevel(int level)
    {
        if (level < 75)
            return Mathf.FloorToInt(level/25f) + 1;
        if (level >= 75 && level < 100)
            return Mathf.FloorToInt(level/25f);
        return Mathf.FloorToInt(level / 100f) + 3;
    }

    /// <summary>
    /// Inverse of GetBaseLevelFromLevel: 1 gives 0, 2 gives 25, 3 gives 50, 4 gives 100, 5 gives
    /// 200.
    /// </summary>
    public static int GetFirstLevelOfBaseLevel(int baseLevel)
    {
        if (baseLevel < 4) return (baseLevel - 1) * 25;
        return (baseLevel - 3) * 100;
    }

    public bool NeedAttention
    {
        get
        {
            return NeedCollection || FiremanIsActive;
        }
    }

    /// <summary>
    /// Autocollect buildings report false because GameOnLogicTick collects for them, and an unbuilt
    /// building (level 0) never needs collection.
    /// </summary>
    public bool NeedCollection
    {
        get
        {
            if (Autocollect) return false;
            if (Level == 0) return false;
            var begin = BeginGenerating;
            var now = CoreExtensions.Now;
            return (now - begin).TotalSeconds >= CollectionTime;
        }
    }

    public int Level
    {
        get
        {
            return State.BuildingLevel;
        }
        set
        {
            State.BuildingLevel = value;
        }
    }

    public BigNumber.FastBigNumber GetBuildingPrice()
    {
        return GetBuildingPrice(State.BuildingLevel);
    }

    /// <summary>
    /// BaseCost for the level is multiplied by the coefficient of every bought price upgrade, then
    /// by TechCardPriceBonus.
    /// </summary>
    public BigNumber.FastBigNumber GetBuildingPrice(int level)
    {
        float coef = 1;
        BigNumber.FastBigNumber cost = BaseCost(level);

        // цена с учетом улучшения по цене
        for (int c = 0; c < State.PriceUpgradeLevel.Length; c++)
        {
            // Each true flag marks a bought upgrade; its index is the provider level whose
            // coefficient applies.
            if (!State.PriceUpgradeLevel[c]) continue;
            coef = _upgradePriceProvider.GetCoef(c);
            cost = cost.Multiply(coef);
        }
        cost = cost.Multiply(TechCardPriceBonus);
        return cost;
    }

    [SerializeField] private UpgradeInfoProviderType _upgradePriceSource;
    [SerializeField] private UpgradeInfoProviderType _upgradeRevenueSource;

    /// <summary>
    /// Both providers are created in Init, so upgrade, price and revenue calls need Init to have
    /// run.
    /// </summary>
    private UpgradeInfoProvider _upgradeRevenueProvider;
    private UpgradeInfoProvider _upgradePriceProvider;

    public BigNumber.FastBigNumber GetPriceUpgradeCost(int level)
    {
        return _upgradePriceProvider.GetPrice(level);
    }

    public float GetPriceUpgradeCoef(int level)
    {
        return _upgradePriceProvider.GetCoef(level);
    }

    /// <summary>
    /// When the index is beyond the saved flags, the array grows to level + 10 and the old flags
    /// are copied over. For example, length 5 and level 7 give a new length of 17. The new array is
    /// stored in the saved state.
    /// </summary>
    public void SetPriceUpgradeLevel(int level, bool val = true)
    {
        if (State.PriceUpgradeLevel.Length > level)
        {
            State.PriceUpgradeLevel[level] = val;
        }
        else
        {
            var cloneArr = new bool[level + 10];
            for (int i = 0; i < State.PriceUpgradeLevel.Length; i++)
            {
                cloneArr[i] = State.PriceUpgradeLevel[i];
            }
            State.PriceUpgradeLevel = cloneArr;
            State.PriceUpgradeLevel[level] = val;
        }
    }

    /// <summary>
    /// Indices past the saved array count as not bought.
    /// </summary>
    public bool GetPriceUpgradeLevel(int level)
    {
        if (State.PriceUpgradeLevel.Length > level)
        {
            return State.PriceUpgradeLevel[level];
        }
        return false;
    }

    public int PriceUpgradesCount()
    {
        return _upgradePriceProvider.LevelsCount();
    }

    public BigNumber.FastBigNumber GetRevenuePerSecond(bool ignoreTurbo = false)
    {
        return GetRevenuePerSecond(Level, ignoreTurbo);
    }

    /// <summary>
    /// The level is raised to at least 1, and LastRPC moves the shared cache to that level. Base
    /// revenue per second is then multiplied by each bought revenue upgrade, the player-wide
    /// upgrade coefficient and TechCardRevenueBonus. With ignoreTurbo, the ad and 24-hour
    /// multipliers are skipped along with turbo; GetRevenueForTime adds those by time overlap
    /// instead.
    /// </summary>
    public BigNumber.FastBigNumber GetRevenuePerSecond(int level, bool ignoreTurbo = false)
    {
        float coef = 1;
        level = Mathf.Max(level, 1);
        if (_lastRpcLevel != level) LastRPC(level);
        var revenue = _lastRps;

        // доход с учетом всех улучшений
        for (int c = 0; c < State.RevenueUpgradeLevel.Length; c++)
        {
            if (!State.RevenueUpgradeLevel[c]) continue;
            coef = _upgradeRevenueProvider.GetCoef(c);
            revenue = revenue.Multiply(coef);
        }

        coef = Game.Instance.PlayerInfo.GetRevenueUpgradeAllCoef();
        revenue = revenue.Multiply(coef);
        revenue = revenue.Multiply(TechCardRevenueBonus);

        if (!ignoreTurbo)
        {
            revenue *= TurboMultiplier;
            if (AdvRevenueX2) revenue *= AdvRevenueX2Multiplier;
            if (Revenue24HoursX2) revenue *= 2;
        }
                
        if (Game.Storage.SaveData.CurrentLaw != null)
        {
            // Unlike CollectionTime, the per-building revenue law matches its numeric value
            // against Idx - 1 with no offset of 10.
            if (Game.Storage.SaveData.CurrentLaw.BonusType == LawBonusType.RevenueAll ||
                (int)Game.Storage.SaveData.CurrentLaw.BonusType == Idx - 1)
            {
                if (Game.Storage.SaveData.CurrentLaw.EndTime >= CoreExtensions.Now.ToUniversalTime())
                {
                    revenue = revenue.Multiply(Game.Storage.SaveData.CurrentLaw.Value);
                }
            }
        }
                
        return revenue;
    }

    /// <summary>
    /// With forceNow, pays for the time elapsed since BeginGenerating. A negative span is made
    /// positive, and the result is capped at one full cycle; without forceNow a full cycle is paid.
    /// </summary>
    public BigNumber.FastBigNumber GetRevenuePerCollect(bool forceNow = false)
    {
        float seconds;
        if (forceNow)
        {
            seconds = (float)(CoreExtensions.Now - BeginGenerating).TotalSeconds;
            if (seconds < 0) seconds = Mathf.Abs(seconds);
            if (seconds > CollectionTime) seconds = CollectionTime;
        }
        else
            seconds = CollectionTime;

        return GetRevenueForTime(BeginGenerating, seconds);
    }

    /// <summary>
    /// Computes revenue for the window from `from` to from + seconds at the given level, or the
    /// current one. It starts from boost-free revenue per second and, for each boost, adds rps
    /// times the seconds it overlaps the window times (multiplier - 1). It then adds the base rps
    /// times seconds. For example, rps 10 over 60 s with 20 s of ad boost gives 10*20*1 + 10*60 =
    /// 800. It returns 0 while the game is initializing.
    /// </summary>
    public BigNumber.FastBigNumber GetRevenueForTime(DateTime from, float seconds, int lvl = -1)
    {
        BigNumber.FastBigNumber revenue = 0;

        if (Game.Initializing) return revenue;

        if (lvl < 0) lvl = Level;
        BigNumber.FastBigNumber rps = GetRevenuePerSecond(lvl, true);

        DateTime end = from + TimeSpan.FromSeconds(seconds);

        // SuperAbilities entry 1 is taken as the turbo ability; its UsageTime and level parameter
        // size each usage window.
        var turboSkill = (TurboBuildingAbility)Game.Instance.SuperAbilities[1];

        DateTime advRevX2End = default(DateTime);
        DateTime advRevX2Start = default(DateTime);
        float advRevX2OverlapingDuraton = 0;
        
        // A year after 1900 means an end was set; the default DateTime has year 1.
        if (AdvRevenueX2End.Year > 1900)
        {
            advRevX2End = AdvRevenueX2End;
            // The ad window is taken as the full duration ending at the stored end.
            advRevX2Start = AdvRevenueX2End - Investor.AdvRevenueDuration;
            advRevX2OverlapingDuraton = OverlapingDuration(from, end, advRevX2Start, advRevX2End);
            revenue += rps.Multiply(advRevX2OverlapingDuraton * (AdvRevenueX2Multiplier - 1));
        }
        
        // подсчет ускорения от карты
        if (Revenue24HoursX2End.Year > 1900)
        {
            // Revenue24HoursX2End holds the end of the 24-hour window, so the window starts 24
            // hours earlier.
            DateTime rev24Start = Revenue24HoursX2End - TimeSpan.FromHours(24);
            float rev24OverlapingDuraton = OverlapingDuration(from, end,  rev24Start, Revenue24HoursX2End);
            revenue += rps.Multiply(rev24OverlapingDuraton * (2 - 1));
            if (rev24OverlapingDuraton > 0)
            {
                // считаем и перекрытие с периодом рекламного бонуса
                if (AdvRevenueX2End.Year > 1900)
                {
                    // When the 24-hour boost and the ad boost overlap, that shared time earns one
                    // more x1 on top. It is measured over the part of the collection span that the
                    // ad boost covers (none gives a negative span, clamped to 0).
                    rev24OverlapingDuraton = OverlapingDuration(from > advRevX2Start ? from : advRevX2Start, end < advRevX2End ? end : advRevX2End, rev24Start, Revenue24HoursX2End);
                    //  но не забываем, что повторный ускоренный доход не может быть больше требуемого периода
                    rev24OverlapingDuraton = Mathf.Clamp(rev24OverlapingDuraton, 0, seconds);
                    revenue += rps.Multiply(rev24OverlapingDuraton * (2 - 1));
                }
            }
        }
        
        float skillOverlapingDuration = 0;
        // Each history entry is the start of one turbo use lasting UsageTime seconds. Overlaps are
        // summed, so uses that overlap one another each count in full.
        for (int i = 0; i < Game.Storage.SaveData.TuboBuildingUsageHistory.Count; i++)
        {
            // calc boost overlapping duration
            var buildingStart = Game.Storage.SaveData.TuboBuildingUsageHistory[i];
            var buildingEnd = buildingStart + TimeSpan.FromSeconds(turboSkill.UsageTime);
            skillOverlapingDuration+=OverlapingDuration(from, end, buildingStart, buildingEnd);
        }

        // добавляем бонус подерды к доходу
        if (skillOverlapingDuration > 0)
            revenue += rps.Multiply(skillOverlapingDuration * (turboSkill.Provider.GetParameter(turboSkill.Level) - 1));
        
        // Base revenue for the whole window, on top of the boost extras added above.
        revenue += rps.Multiply(seconds);

        // A separate copy is divided down for rounding, so revenue stays intact unless a rounding
        // rule replaces it.
        BigNumber.FastBigNumber revC = new BigNumber.FastBigNumber(revenue);

        // округление
        BigNumber.FastBigNumber
            beforeLast = null;
        int mantissaOrder = 0;
        // Rounding: divide by 1000 until below 1000, keeping beforeLast as the value one step
        // before the last division. remainder is then what that step drops, e.g. 1,950,000 gives
        // revC 1, beforeLast 1950, remainder 950.
        while (revC >= CoreExtensions.Num1000)
        {
            beforeLast = new BigNumber.FastBigNumber(revC);
            revC /= CoreExtensions.Num1000;
            mantissaOrder++;
        }
        if (beforeLast != null)
        {
            BigNumber.FastBigNumber remainder = beforeLast - revC * CoreExtensions.Num1000;
            // A dropped part of 900 or more rounds up: 1,950,000 gives (1 + 1) * 1000 * 1000 =
            // 2,000,000.
            if (remainder >= CoreExtensions.Num900)
            {
                revenue = revC + 1;
                for (; mantissaOrder > 0; mantissaOrder--)
                    revenue *= CoreExtensions.Num1000;
            }
            // A dropped part strictly between 400 and 500 snaps to a half. For example, 1,450,000
            // has revC 1 and remainder 450, giving 1 * 1000 + 500 = 1500, then times 1000 once =
            // 1,500,000. Other remainders leave revenue unrounded.
            if (remainder > CoreExtensions.Num400 &&
                remainder < CoreExtensions.Num500)
            {
                revenue = revC * CoreExtensions.Num1000 + CoreExtensions.Num500;
                for (; mantissaOrder > 1; mantissaOrder--)
                    revenue *= CoreExtensions.Num1000;
            }
        }

        // A zero result after rounding is replaced by StartRpc; the early return while
        // initializing still gives 0.
        if (revenue == CoreExtensions.Num0) revenue = StartRpc;

        return revenue;
    }

    /// <summary>
    /// Returns the seconds shared by two time ranges, or 0 when they are disjoint or only touch.
    /// For example, 0-60 and 40-100 give 60 - 40 = 20.
    /// </summary>
    public static float OverlapingDuration(DateTime aStart, DateTime aEnd, DateTime bStart, DateTime bEnd)
    {
        if (aStart <= bEnd && bStart <= aEnd) // if ranges overlap
        {
            if (aStart < bStart) // bStart is in the middle
            {
                var res = aEnd - bStart;
                if (bEnd < aEnd) res -= (aEnd - bEnd);
                return (float) res.TotalSeconds;
            }
            else // aStart is in the middle or both start together
            {
                var res = bEnd - aStart;
                if (aEnd < bEnd) res -= (bEnd - aEnd);
                return (float) res.TotalSeconds;
            }
        }
        return 0;
    }

    public BigNumber.FastBigNumber GetRevenueUpgradeCost(int level)
    {
        return _upgradeRevenueProvider.GetPrice(level);
    }

    public float GetRevenueUpgradeCoef(int level)
    {
        return _upgradeRevenueProvider.GetCoef(level);
    }

    /// <summary>
    /// Same growth rule as SetPriceUpgradeLevel, applied to the revenue upgrade flags.
    /// </summary>
    public void SetRevenueUpgradeLevel(int level, bool val = true)
    {
        if (State.RevenueUpgradeLevel.Length > level)
        {
            State.RevenueUpgradeLevel[level] = val;
        }
        else
        {
            var cloneArr = new bool[level + 10];
            for (int i = 0; i < State.RevenueUpgradeLevel.Length; i++)
            {
                cloneArr[i] = State.RevenueUpgradeLevel[i];
            }
            State.RevenueUpgradeLevel = cloneArr;
            State.RevenueUpgradeLevel[level] = val;
        }
    }

    public bool GetRevenueUpgradeLevel(int level)
    {
        if (State.RevenueUpgradeLevel.Length > level)
        {
            return State.RevenueUpgradeLevel[level];
        }
        return false;
    }

    public int RevenueUpgradesCount()
    {
        return _upgradeRevenueProvider.LevelsCount();
    }

    public DateTime FiremanBeginWork
    {
        get { return State.FiremanBeginWork; }
        set { State.FiremanBeginWork = value; }
    }

    /// <summary>
    /// Read values are the stored duration scaled by FireTimeBonus, while the setter stores the
    /// unscaled value. Reading straight after a set can therefore return a different span.
    /// </summary>
    public TimeSpan FiremanDuration
    {
        get { return TimeSpan.FromMinutes(State.FiremanDuration.TotalMinutes * TechCardManager.FireTimeBonus); }
        set { State.FiremanDuration = value; }
    }

    public List<DateTime> FiremanBeginWorkPlan
    {
        get { return State.FiremanBeginWorkPlan; }
        set { State.FiremanBeginWorkPlan = value; }
    }

    public List<TimeSpan> FiremanDurationPlan
    {
        get { return State.FiremanDurationPlan; }
        set { State.FiremanDurationPlan = value; }
    }

    public int FiremanCrystals
    {
        get { return State.FiremanCrystals; }
        set { State.FiremanCrystals = value; }
    }

    /// <summary>
    /// Active strictly after FiremanBeginWork and until Fireman.Duration(this) has passed,
    /// inclusive at the end; it does not use FiremanDuration.
    /// </summary>
    public bool FiremanIsActive
    {
        get
        {
            TimeSpan fromStart = CoreExtensions.Now - FiremanBeginWork;
            TimeSpan remain = Fireman.Duration(this) - fromStart;
            return fromStart.TotalSeconds > 0 && remain.TotalSeconds >= 0;
        }
    }

    /// <summary>
    /// The two plans are parallel lists: begin i pairs with duration i. Bounds are inclusive at
    /// both ends, and the duration list must be at least as long as the begin list.
    /// </summary>
    public bool FiremanWillBeActiveAt(DateTime dt)
    {
        if (FiremanBeginWorkPlan == null || FiremanBeginWorkPlan.Count == 0 ||
            FiremanDurationPlan == null || FiremanDurationPlan.Count == 0) return false;
        for (int i = 0; i < FiremanBeginWorkPlan.Count; i++)
        {
            if (dt >= FiremanBeginWorkPlan[i] && dt <= FiremanBeginWorkPlan[i] + FiremanDurationPlan[i])
                return true;
        }
        return false;
    }

    /// <summary>
    /// Undoes the subscription that Init adds; each Init call without a Deinit adds another
    /// handler.
    /// </summary>
    public void Deinit()
    {
        EventManager.LogicTick -= GameOnLogicTick;
    }

    /// <summary>
    /// The cost cache is cleared before ApplyOverride so that costs are rebuilt from the overridden
    /// parameters. Both providers read from "Buildings/" plus the asset name with different second
    /// arguments. Any provider type other than File throws.
    /// </summary>
    public void Init()
    {
        _costCache.Clear();
        ApplyOverride();
        EventManager.LogicTick += GameOnLogicTick;

        switch (_upgradeRevenueSource)
        {
            case UpgradeInfoProviderType.File:
                _upgradeRevenueProvider = new FileUpgradeInfoProvider("Buildings/" + this.name, 0);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        switch (_upgradePriceSource)
        {
            case UpgradeInfoProviderType.File:
                _upgradePriceProvider = new FileUpgradeInfoProvider("Buildings/" + this.name, 2);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Replaces any existing state for this building with a fresh one: level 0, no upgrades, no
        // autocollect.
        Game.Storage.SaveData.BuildingStates[_id] = new Storage.Data.BuildingState();
        State.BuildingLevel = 0;
        State.PriceUpgradeLevel = new bool[_upgradePriceProvider.LevelsCount()];
        State.RevenueUpgradeLevel = new bool[_upgradeRevenueProvider.LevelsCount()];

        State.AutoCollect = false;
        // The turbo multiplier and both boost ends are static or shared through save data, so each
        // building's Init resets them for every building.
        TurboMultiplier = 1;
        AdvRevenueX2End = new DateTime();
        Revenue24HoursX2End = new DateTime();

        // The level animation and the lock are cloned only on the first Init. The lock is parented
        // one unit above the animation, and both start hidden.
        if (CachedLevelAnimation == null)
        {
            CachedLevelAnimationGameObject = Instantiate<GameObject>(LevelAnimation().gameObject);
            CachedLevelAnimation = CachedLevelAnimationGameObject.GetComponent<SkeletonRenderer>();
            CachedLevelAnimationTransform = CachedLevelAnimationGameObject.transform;
            CachedLevelAnimationGameObject.SetActive(false);
            Transform lockTransform = Instantiate<GameObject>(Game.Instance.BuildingLock).transform;
            lockTransform.SetParent(CachedLevelAnimationTransform);
            lockTransform.localScale = Vector3.one;
            lockTransform.localPosition = Vector3.up;
            CachedLock = lockTransform.gameObject;
            CachedLock.SetActive(false);
        }
    }

    /// <summary>
    /// Resets the revenue cache to level 1 from StartRpc; LastRPC(1) then returns at once because
    /// the level already matches. BaseCost(Level) fills the cost cache up to the current level.
    /// </summary>
    public void RecalcRpcInit()
    {
        _lastRpc = StartRpc;
        _lastRps = _lastRpc / (int)CollectionTime;
        _lastRpcLevel = 1;
        LastRPC(1);
        BaseCost(Level);
    }

    /// <summary>
    /// Moves BeginGenerating forward by whole elapsed cycles and keeps the partial progress. For
    /// example, CollectionTime 10 with 35 s elapsed gives 3 periods, so begin moves 30 s and 5 s of
    /// progress remain.
    /// </summary>
    public void CorrectBeginTime(DateTime now)
    {
        var timeSpend = now - State.BeginGenerating;
        int periods = Mathf.FloorToInt((float) timeSpend.TotalSeconds/CollectionTime);
        State.BeginGenerating += TimeSpan.FromSeconds(CollectionTime*periods);
    }

    /// <summary>
    /// Only autocollect buildings that are built and have no active fireman collect here, once a
    /// full cycle has elapsed. The effect and sound play only when this building is the one shown
    /// (CurrentBuildingIndex is zero-based, hence Idx - 1) and the boss is not active.
    /// </summary>
    private void GameOnLogicTick()
    {
        if (Level == 0) return;
        if (!Autocollect) return;
        if (FiremanIsActive) return;
        var begin = BeginGenerating;
        var now = CoreExtensions.Now;
        if ((now - begin).TotalSeconds >= CollectionTime)
        {
            Collect();
            if (Game.Instance.CurrentBuildingIndex == Idx - 1 && !Game.Instance.Boss.isActiveAndEnabled)
            {
                Game.Instance.ShowExplodeBig();
                SoundManager.PlayCollectClick();
            }
        }
    }

    public void SaveBeginGenerating(TimeSpan offset)
    {
        State.BeginGenerating = CoreExtensions.Now - offset;
    }

    public void SaveBeginGenerating()
    {
        State.BeginGenerating = CoreExtensions.Now;
    }

    /// <summary>
    /// For autocollect with a cycle of 1 s or less, one second of boosted revenue per second is
    /// paid. Otherwise the time-based amount is paid. BeginGenerating then resets to now, so time
    /// beyond the cycle is not carried over. The amount is added to both Balance and Capital, and
    /// the game is saved.
    /// </summary>
    public void Collect(bool forceNow = false, bool showMoney = false)
    {
        BigNumber.FastBigNumber revenue;
        if (Autocollect && CollectionTime <= 1)
        {
            revenue = GetRevenuePerSecond();       
        }
        else
        {
            revenue = GetRevenuePerCollect(forceNow);
        }

        State.BeginGenerating = CoreExtensions.Now;

        Game.Storage.Balance += revenue;
        Game.Storage.Capital += revenue;
        Game.Storage.Save(false);

        if (showMoney)
            Game.Instance.SpawnFlyingMoney(Vector3.zero, revenue.MoneyFormat(true));
    }

    public DateTime BeginGenerating
    {
        get { return State.BeginGenerating; }
    }

    /// <summary>
    /// Snapshot of BeginGenerating; later changes to State do not update it.
    /// </summary>
    public void CacheBeginGenerating()
    {
        BeginGeneratingCached = BeginGenerating;
    }

    public DateTime BeginGeneratingCached { get; private set; }

    /// <summary>
    /// Remaining hours of the current cycle times 7 times (Level / 50 + 1), using integer division
    /// on the level, then rounded up to at least 1. For example, a 7200 s cycle with 30 minutes
    /// elapsed at level 60 gives 1.5 * 7 * 2 = 21.
    /// </summary>
    public int GetCollectBoosPrice()
    {
        var price = (float) (CollectionTime/60 - (CoreExtensions.Now - BeginGenerating).TotalMinutes)/60
                    *7f*(Level/50 + 1);
        return Mathf.CeilToInt(Mathf.Max(1, price));
    }

    [SerializeField]
    private SkeletonRenderer _levelAnimation;

    #region Serialization

    /// <summary>
    /// When a remote override is active, the balance fields are replaced from entry Idx - 1, so Idx
    /// is 1-based and must be set before Init. Array.Clone copies the array, but the CoefM objects
    /// inside it are shared.
    /// </summary>
    public void ApplyOverride()
    {
        if (!RemoteParametersOverride.Active)
            return;
        _defaultCollectionTime = RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].DefaultCollectionTime;
        _defaultPriceMantissa = RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].DefaultPriceMantissa;
        _defaultPriceOrder = RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].DefaultPriceOrder;
        _startRPC_Mantissa = RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].StartRpcMantissa;
        _startRPC_Order = RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].StartRpcOrder;
        _revenueMult = RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].RevenueMult;
        _costMult = RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].CostMult;
        _autocollectPriceMantissa = RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].AutocollectPriceMantissa;
        _autocollectPriceOrder = RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].AutocollectPriceOrder;
        CoefM[] bldgInfoCoefMs = RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].CoefMs;
        if (bldgInfoCoefMs != null)
        {
            _coefMs = (CoefM[])bldgInfoCoefMs.Clone();
        }
        else
        {
            _coefMs = null;
        }
    }

    /// <summary>
    /// The inverse of ApplyOverride: writes this building's current balance fields into a new
    /// override entry at Idx - 1.
    /// </summary>
    public void SaveCurrentState()
    {
        RemoteParametersOverride.Instance.BuildingInfos[Idx - 1] = new BuildingInfoOverride();
        RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].DefaultCollectionTime = _defaultCollectionTime;
        RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].DefaultPriceMantissa = _defaultPriceMantissa;
        RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].DefaultPriceOrder = _defaultPriceOrder;
        RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].StartRpcMantissa = _startRPC_Mantissa;
        RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].StartRpcOrder = _startRPC_Order;
        RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].RevenueMult = _revenueMult;
        RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].CostMult = _costMult;
        RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].AutocollectPriceMantissa = _autocollectPriceMantissa;
        RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].AutocollectPriceOrder = _autocollectPriceOrder;
        if (_coefMs != null)
        {
            RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].CoefMs = (CoefM[]) _coefMs.Clone();
        }
        else
        {
            RemoteParametersOverride.Instance.BuildingInfos[Idx - 1].CoefMs = null;
        }
        
    }
    #endregion
}

 /// <summary>
 /// Per-level data for an ability: usage and cooldown times, price, an integer parameter and the
 /// number of levels.
 /// </summary>
 public abstract class AbilityInfoProvider
    {
        public abstract int GetUsageTime(int level);
        public abstract int GetCooldownTime(int level);
        public abstract BigNumber.FastBigNumber GetPrice(int level);
        public abstract int GetParameter(int level);
        public abstract int GetLevelsCount();
    }
