/*
 * Holds the game's tuning values as a Unity ScriptableObject asset: click revenue and its upgrade
 * cost, card progression tables, investor, fireman, resurrection, task reward and shop prices.
 * Each value is a serialized field with an inspector default and is exposed through a read-only
 * property. Two per-click values are built lazily as FastBigNumber objects and cached, and the
 * resurrection threshold is parsed from a string on every read. Init clears the click cache and
 * calls ApplyOverride, which copies the remote values over the fields only when
 * RemoteParametersOverride.Active is set. SaveCurrentState copies the other way, so the two
 * methods form a round trip that must list the same fields.
 */
using System;
using UnityEngine;

public class CommonInfo : ScriptableObject, IParametersOverride {
     /// <summary>
     /// Cache behind DefaultRevenuePerClick. A private field without SerializeField is not stored
     /// in the asset, so it is null after each load and is filled on first read from _rpc.
     /// </summary>
     [HideInInspector]
    private BigNumber.FastBigNumber _defaultRevenuePerClick;
    /// <summary>
    /// Cache behind DefaultRevenuePerClickUpgradeCost, built from _rpcUpgradeCost on first read and
    /// cleared by ApplyOverride when that source changes.
    /// </summary>
    [HideInInspector]
    private BigNumber.FastBigNumber _defaultRevenuePerClickUpgradeCost;

    /// <summary>
    /// This flag and _crystalsForNotif are the two fields ApplyOverride and SaveCurrentState never
    /// touch, so only the asset's stored value sets them.
    /// </summary>
    [SerializeField]
    [Header("Misc")]
    private bool _enableOffers ;
    
    [SerializeField]
    private bool _disableLocalPurchaseCheck;
        
        
    /// <summary>
    /// Each element pairs a Hours value with a Factor. ApplyOverride swaps in the remote array
    /// whole, so its length comes from the override, not from the asset.
    /// </summary>
    [SerializeField]
    [Header("Passive revenue")]
    private PassiveRevenueFactor[] _passiveRevenueFactors;

    /// <summary>
    /// These four arrays and _techCardPriceFactor are overridden as one group. ApplyOverride
    /// replaces all five only when the remote CardProgressionGoldUp is non-null, otherwise it keeps
    /// all five from the asset.
    /// </summary>
    [SerializeField]
    [Header("Cards")]
    private float[] _cardProgressionGoldUp;
    [SerializeField]
    private float[] _cardProgressionGoldDown;
    [SerializeField]
    private float[] _cardProgressionSimpleUp;
    [SerializeField]
    private float[] _cardProgressionSimpleDown;
    [SerializeField]
    private int _mafiaCoef = 35;
    [SerializeField]
    private float _mafiaTime = 30;
    /// <summary>
    /// Field initializers like this one are only starting values. When the asset is loaded, the
    /// value stored in the asset replaces them.
    /// </summary>
    [SerializeField]
    private int _initBalance = 10000;
    [SerializeField]
    private int _initCrystalls = 25;

    [Header("RPC")]
    [SerializeField]
    private int _rpc = 1;
    [SerializeField]
    private float _rpcGrow = 1.15f;
  
    [SerializeField]
    private float _bundleChance = 0.1f;
    [SerializeField]
    private float _bundleMultiplier = 20.0f;
    

    [Header("RPC Cost")]
    [SerializeField]
    private int _rpcUpgradeCost = 10;
    [SerializeField]
    private float _rpcUpgradeCostGrow = 1.17f;

    /// <summary>
    /// Kept as a pair with _investorEveryMax. ApplyOverride replaces both from the remote values in
    /// the same call.
    /// </summary>
    [SerializeField]
    private int _investorEveryMin = 30;
    [SerializeField]
    private int _investorEveryMax = 180;
    [SerializeField]
    private int _crystalsForNotif = 300;
    [SerializeField]
    private int _crystalsForTutorial = 70;

    [Tooltip("Порог капитала для перерождения")]
    [SerializeField]
    private string _resurrectionCapitalThreshold = "21000000000000";

    [Tooltip("Множитель порога при перерождении")]
    [SerializeField]
    private float _resurrectionThresholdFactor = 2;

    [SerializeField]
    [Tooltip("Сколько кристаллов выдавать зарекламу инвестором")]
    private int _investorCrystallsForAdv = 5;

    [SerializeField]
    [Tooltip("На сколько часов давать Двойную выгоду за рекламу инвестором")]
    private int _investorHoursDoubleRevenueForAdv = 4;
    
    
    [Tooltip("Сколько кристаллов можеть дать инвестор бесплатно")]
    [SerializeField]
    private int _investorCrystallsForFree = 1;


    [SerializeField]
    [Tooltip("За какое время инвестор дает доход от всех предприятий")]
    private int _investorFastMoneyTimeMinutes = 2;

        
    [SerializeField]
    private float _techCardPriceFactor = 1.1f;
    [SerializeField]
    private float _infinitBuildingRevenueUpgradePriceFactor = 1.1f;
    [SerializeField]
    private int _infinitBuildingRevenueUpgradePriceCoef = 75;
    [SerializeField]
    private float _infinitBuildingRevenueMultiplier = 1.5f;
    [SerializeField]
    private int _editPlayerCost = 100;


        
    /// <summary>
    /// Task rewards are uint, so neither the inspector nor the override can make them negative.
    /// </summary>
    [SerializeField]
    private uint _taskRevenueAutocollect = 35;
    [SerializeField]
    private uint _taskRevenueBuilding = 50;
    [SerializeField]
    private uint _taskRevenueMafia = 200;
    [SerializeField]
    private uint _taskRevenueVote = 200;
    [SerializeField]
    private uint _taskRevenueResurrection = 500;
    [SerializeField]
    private uint _taskRevenueSuperAbility = 20;
    [SerializeField]
    private uint _taskRevenueTap = 20;

    [Header("Resurrection")]
    [SerializeField]
    private uint _resurrectionPowerCoef = 5;
    [SerializeField]
    private uint _resurrectionPowerCoefAdditional = 1;
    [SerializeField]
    private uint _resurrectionTechPointsCoef = 5;
    [SerializeField]
    private uint _resurrectionTechPointsCoefAdditional = 1;
    

    [Header("Fireman")]
    [SerializeField]
    private float _firemanActivModeCheckEveryMin = 10;
    [SerializeField]
    private float _firemanPassiveModeCheckEveryMin = 300;
    [SerializeField]
    private float _firemanTimeoutBeforeNextFireMin = 180;
    [SerializeField]
    private float _firemanTimeoutOppositeMin = 10;
    [SerializeField]
    private float _firemanTimeoutBeforeNextFireMin2 = 180;  
    [SerializeField]
    private float _firemanChanceActiveMode = 0.5f;
    [SerializeField]
    private float _firemanChancePassiveMode = 0.8f;
    [SerializeField]
    private float _firemanMaxDurationHours = 10;
    [SerializeField]
    private float _firemanDurationRange = 0.2f;
    [SerializeField]
    private float _firemanStepTimeHours = 1;
    /// <summary>
    /// Ten default entries, the same count as _firemanCrystalsBuildingCoefs and
    /// _buildingMafiaFactors. An override may supply arrays of any length.
    /// </summary>
    [SerializeField]
    private float[] _firemanBuildingDistribution = {3,5,7,7,10,12,12,14,15,15};
    [SerializeField]
    private float[] _firemanCrystalsBuildingCoefs = {0.2f,0.3f,0.4f,0.5f,0.7f,0.9f,1.0f,1.2f,1.4f,1.6f};
    /// <summary>
    /// Seventeen defaults, falling from 0.85 to 0.05 in steps of 0.05.
    /// </summary>
    [SerializeField]
    private float[] _firemanCrystalsLevelCoefs = {0.85f,0.80f,0.75f,0.70f,0.65f,0.60f,0.55f,0.50f,0.45f,0.40f,0.35f,0.30f,0.25f,0.20f,0.15f,0.10f,0.05f};
    [SerializeField]
    private float[] _firemanTimeOverride = {1,2,3,4};
    [SerializeField]
    private float _firemanCrystalsCoef = 60;

    /// <summary>
    /// Ten defaults, all 1.
    /// </summary>
    [SerializeField]
    private int[] _buildingMafiaFactors = new int[] {1,1,1,1,1,1,1,1,1,1};        
        
    [Header("Shop")]
    [SerializeField]
    private int _goldRainPrice = 100;
    [SerializeField]
    private int _resetTimersPrice = 80;
    [SerializeField]
    private int _doubleRevenuePrice = 150;
    
    /// <summary>
    /// Array properties return the stored array itself, not a copy, so a caller that writes into it
    /// changes the values this object holds.
    /// </summary>
    public float[] CardProgressionGoldUp => _cardProgressionGoldUp;
    public float[] CardProgressionGoldDown => _cardProgressionGoldDown;
    public float[] CardProgressionSimpleUp => _cardProgressionSimpleUp;
    public float[] CardProgressionSimpleDown => _cardProgressionSimpleDown;

    public float MafiaTime => _mafiaTime;

    /// <summary>
    /// Builds the FastBigNumber once from _rpc and then returns that same instance on every read
    /// until the cache is cleared. For example, with _rpc = 1 the first read creates
    /// FastBigNumber(1) and later reads return that object. If an override sets _rpc to 3 and
    /// clears the cache, the next read creates FastBigNumber(3).
    /// </summary>
    public BigNumber.FastBigNumber DefaultRevenuePerClick {
        get {
            if (_defaultRevenuePerClick == null)
            {
                _defaultRevenuePerClick = new BigNumber.FastBigNumber(_rpc);
            }
            return _defaultRevenuePerClick;
        }
    }
    /// <summary>
    /// Отключает проверку локальных покупок
    /// </summary>
    public bool DisableLocalPurchaseCheck => _disableLocalPurchaseCheck;

    public int InitCrystalls => _initCrystalls;

    public int EditPlayerCost => _editPlayerCost;

    public float InfinitBuildingRevenueMultiplier => _infinitBuildingRevenueMultiplier;

    public int[] BuildingMafiaFactors => _buildingMafiaFactors;

    public uint TaskRevenueAutocollect => _taskRevenueAutocollect;

    public uint TaskRevenueBuilding => _taskRevenueBuilding;

    public uint TaskRevenueMafia => _taskRevenueMafia;

    public uint TaskRevenueVote => _taskRevenueVote;
    public uint TaskRevenueResurrection => _taskRevenueResurrection;

    public int CrystalsForNotif => _crystalsForNotif;

    public uint TaskRevenueSuperAbility => _taskRevenueSuperAbility;

    public uint TaskRevenueTap => _taskRevenueTap;

    public float TechCardPriceFactor => _techCardPriceFactor;

    public float FiremanActivModeCheckEveryMin => _firemanActivModeCheckEveryMin;

    public int InfinitBuildingRevenueUpgradePriceCoef => _infinitBuildingRevenueUpgradePriceCoef;

    public float InfinitBuildingRevenueUpgradePriceFactor => _infinitBuildingRevenueUpgradePriceFactor;

    public bool EnableOffers => _enableOffers;
    public float[] FiremanTimeOverride => _firemanTimeOverride;

    public float FiremanTimeoutBeforeNextFireMin => _firemanTimeoutBeforeNextFireMin;

    public float FiremanTimeoutOppositeMin => _firemanTimeoutOppositeMin;

    public float FiremanTimeoutBeforeNextFireMin2 => _firemanTimeoutBeforeNextFireMin2;

    public float FiremanChanceActiveMode => _firemanChanceActiveMode;

    public PassiveRevenueFactor[] PassiveRevenueFactors => _passiveRevenueFactors;

    public float FiremanChancePassiveMode => _firemanChancePassiveMode;

    public float FiremanPassiveModeCheckEveryMin => _firemanPassiveModeCheckEveryMin;

    public float[] FiremanBuildingDistribution => _firemanBuildingDistribution;

    public float FiremanMaxDurationHours => _firemanMaxDurationHours;
    public uint ResurrectionPowerCoefAdditional => _resurrectionPowerCoefAdditional;
    public uint ResurrectionPowerCoef => _resurrectionPowerCoef;
    public uint ResurrectionTechPointsCoefAdditional => _resurrectionTechPointsCoefAdditional;
    public uint ResurrectionTechPointsCoef => _resurrectionTechPointsCoef;

    public float FiremanDurationRange => _firemanDurationRange;

    public float FiremanStepTimeHours => _firemanStepTimeHours;

    public float[] FiremanCrystalsLevelCoefs => _firemanCrystalsLevelCoefs;

    public float[] FiremanCrystalsBuildingCoefs => _firemanCrystalsBuildingCoefs;

    public float FiremanCrystalsCoef => _firemanCrystalsCoef;

    public float RpcGrow => _rpcGrow;

    public float BundleChance => _bundleChance;

    public float BundleMultiplier => _bundleMultiplier;
    /// <summary>
    /// Same lazy cache as DefaultRevenuePerClick, seeded from _rpcUpgradeCost. With the default of
    /// 10, the first read creates FastBigNumber(10) and keeps returning it until ApplyOverride sets
    /// the cache to null.
    /// </summary>
    public BigNumber.FastBigNumber DefaultRevenuePerClickUpgradeCost {
        get {
            if (_defaultRevenuePerClickUpgradeCost == null) {
                _defaultRevenuePerClickUpgradeCost = new BigNumber.FastBigNumber(_rpcUpgradeCost);
            }
            return _defaultRevenuePerClickUpgradeCost;
        }
    }

    public float RpcUpgradeCostGrow => _rpcUpgradeCostGrow;

    public int InitBalance => _initBalance;

    public int MafiaCoef => _mafiaCoef;

    public int InvestorEveryMin => _investorEveryMin;

    public int InvestorEveryMax => _investorEveryMax;

    public int CrystalsForTutorial => _crystalsForTutorial;

    public int ShopGoldRainPrice => _goldRainPrice;
    public int ShopDoubleRevenuePrice => _doubleRevenuePrice;
    public int ShopResetTimersPrice => _resetTimersPrice;


    /// <summary>
    /// Creates a new FastBigNumber from the stored string on each read, unlike the two cached
    /// properties above. Callers get separate objects, and a changed _resurrectionCapitalThreshold
    /// shows up at once with no cache to clear.
    /// </summary>
    public BigNumber.FastBigNumber ResurrectionCapitalThreshold => new BigNumber.FastBigNumber(_resurrectionCapitalThreshold);

    public float ResurrectionThresholdFactor => _resurrectionThresholdFactor;

    public int InvestorCrystallsForAdv => _investorCrystallsForAdv;

    public int InvestorHoursDoubleRevenueForAdv => _investorHoursDoubleRevenueForAdv;

    public int InvestorCrystallsForFree => _investorCrystallsForFree;

    public int InvestorFastMoneyTimeMinutes => _investorFastMoneyTimeMinutes;

    /// <summary>
    /// Clears the click cache before applying overrides. When the override is inactive,
    /// ApplyOverride returns at once, so this line is the only reset in that case. The upgrade-cost
    /// cache is reset only inside ApplyOverride.
    /// </summary>
    public void Init()
    {
        // Drops the cached revenue per click so the next read of DefaultRevenuePerClick is rebuilt
        // from _rpc.
        _defaultRevenuePerClick = null;
        ApplyOverride();
    }
    
    /// <summary>
    /// Does nothing unless RemoteParametersOverride.Active is true. Otherwise it copies every
    /// remote value except _enableOffers and _crystalsForNotif over the fields. Arrays and
    /// PassiveRevenueFactor objects are assigned by reference, so this object and the override
    /// share them from then on.
    /// </summary>
    public void ApplyOverride()
    {
        // Without an active override the inspector values stay as they are, and neither cache is
        // touched here.
        if (!RemoteParametersOverride.Active)
            return;

        _mafiaCoef = RemoteParametersOverride.Instance.CommonInfo_MafiaCoef;
        _mafiaTime =    RemoteParametersOverride.Instance.CommonInfo_MafiaTime;
        _initBalance =    RemoteParametersOverride.Instance.CommonInfo_InitBalance;
        _rpc = RemoteParametersOverride.Instance.CommonInfo_Rpc;
        // Must follow the _rpc assignment. Without it, DefaultRevenuePerClick would keep returning
        // the number built from the old _rpc.
        _defaultRevenuePerClick = null;
        _rpcGrow =   RemoteParametersOverride.Instance.CommonInfo_RpcGrow;
        _bundleChance =    RemoteParametersOverride.Instance.CommonInfo_BundleChance;
        _bundleMultiplier = RemoteParametersOverride.Instance.CommonInfo_BundleMultiplier;
        _rpcUpgradeCost = RemoteParametersOverride.Instance.CommonInfo_RpcUpgradeCost;
        // Same reason as the click cache: forces DefaultRevenuePerClickUpgradeCost to rebuild from
        // the new _rpcUpgradeCost on its next read.
        _defaultRevenuePerClickUpgradeCost = null;
        _rpcUpgradeCostGrow = RemoteParametersOverride.Instance.CommonInfo_RpcUpgradeCostGrow;
        _investorEveryMin = RemoteParametersOverride.Instance.CommonInfo_InvestorEveryMin;
        _investorEveryMax = RemoteParametersOverride.Instance.CommonInfo_InvestorEveryMax;
        _crystalsForTutorial = RemoteParametersOverride.Instance.CommonInfo_CrystalsForTutorial;
        // The threshold stays a string here, so the remote value must be text that FastBigNumber
        // can parse when the property is read.
        _resurrectionCapitalThreshold = RemoteParametersOverride.Instance.CommonInfo_ResurrectionCapitalThreshold;
        _resurrectionThresholdFactor = RemoteParametersOverride.Instance.CommonInfo_ResurrectionThresholdFactor;
        _investorCrystallsForAdv = RemoteParametersOverride.Instance.CommonInfo_InvestorCrystallsForAdv;
        _investorHoursDoubleRevenueForAdv = RemoteParametersOverride.Instance.CommonInfo_InvestorHoursDoubleRevenueForAdv;
        _investorCrystallsForFree = RemoteParametersOverride.Instance.CommonInfo_InvestorCrystallsForFree;
        _investorFastMoneyTimeMinutes = RemoteParametersOverride.Instance.CommonInfo_InvestorFastMoneyTimeMinutes;
        
        _firemanActivModeCheckEveryMin = RemoteParametersOverride.Instance.CommonInfo_FiremanActivModeCheckEveryMin;
        _firemanPassiveModeCheckEveryMin = RemoteParametersOverride.Instance.CommonInfo_FiremanPassiveModeCheckEveryMin;
        _firemanTimeoutBeforeNextFireMin = RemoteParametersOverride.Instance.CommonInfo_FiremanTimeoutBeforeNextFireMin;
        _firemanTimeoutOppositeMin = RemoteParametersOverride.Instance.CommonInfo_FiremanTimeoutOppositeMin;
        _firemanTimeoutBeforeNextFireMin2 = RemoteParametersOverride.Instance.CommonInfo_FiremanTimeoutBeforeNextFireMin2;
        _firemanChanceActiveMode = RemoteParametersOverride.Instance.CommonInfo_FiremanChanceActiveMode;
        _firemanChancePassiveMode = RemoteParametersOverride.Instance.CommonInfo_FiremanChancePassiveMode;
        _firemanMaxDurationHours = RemoteParametersOverride.Instance.CommonInfo_FiremanMaxDurationHours;
        _firemanDurationRange = RemoteParametersOverride.Instance.CommonInfo_FiremanDurationRange;
        _firemanStepTimeHours = RemoteParametersOverride.Instance.CommonInfo_FiremanStepTimeHours;
        // The fireman tables are replaced wholesale, so the remote arrays decide the lengths seen
        // through FiremanBuildingDistribution and the other fireman array properties.
        _firemanBuildingDistribution = RemoteParametersOverride.Instance.CommonInfo_FiremanBuildingDistribution;
        _firemanCrystalsBuildingCoefs = RemoteParametersOverride.Instance.CommonInfo_FiremanCrystalsBuildingCoefs;
        _firemanCrystalsLevelCoefs = RemoteParametersOverride.Instance.CommonInfo_FiremanCrystalsLevelCoefs;
        _firemanTimeOverride = RemoteParametersOverride.Instance.CommonInfo_FiremanTimeOverride;
        _firemanCrystalsCoef = RemoteParametersOverride.Instance.CommonInfo_FiremanCrystalsCoef;
        
        _passiveRevenueFactors = RemoteParametersOverride.Instance.CommonInfo_PassiveRevenueFactors;
        _goldRainPrice = RemoteParametersOverride.Instance.CommonInfo_GoldRainPrice;
        _resetTimersPrice = RemoteParametersOverride.Instance.CommonInfo_ResetTimersPrice;
        _doubleRevenuePrice = RemoteParametersOverride.Instance.CommonInfo_DoubleRevenuePrice;
        
        _resurrectionPowerCoef = RemoteParametersOverride.Instance.CommonInfo_ResurrectionPowerCoef;
        _resurrectionPowerCoefAdditional = RemoteParametersOverride.Instance.CommonInfo_ResurrectionPowerCoefAdditional;
        _resurrectionTechPointsCoef = RemoteParametersOverride.Instance.CommonInfo_ResurrectionTechPointsCoef;
        _resurrectionTechPointsCoefAdditional = RemoteParametersOverride.Instance.CommonInfo_ResurrectionTechPointsCoefAdditional;
        
        
        // The whole tech group hangs on one check. If the remote CardProgressionGoldUp is null,
        // the price factor and all four progression arrays keep their asset values, even where the
        // remote has the other arrays filled in.
        if (RemoteParametersOverride.Instance.CommonInfo_Tech.CardProgressionGoldUp != null)
        {
            _techCardPriceFactor = RemoteParametersOverride.Instance.CommonInfo_Tech.CommonInfo_TechCardPriceFactor;
            _cardProgressionGoldUp = RemoteParametersOverride.Instance.CommonInfo_Tech.CardProgressionGoldUp;
            _cardProgressionGoldDown = RemoteParametersOverride.Instance.CommonInfo_Tech.CardProgressionGoldDown;
            _cardProgressionSimpleUp = RemoteParametersOverride.Instance.CommonInfo_Tech.CardProgressionSimpleUp;
            _cardProgressionSimpleDown = RemoteParametersOverride.Instance.CommonInfo_Tech.CardProgressionSimpleDown;
        }
        
        _taskRevenueAutocollect = RemoteParametersOverride.Instance.CommonInfo_TaskRevenueAutocollect;
        _taskRevenueBuilding = RemoteParametersOverride.Instance.CommonInfo_TaskRevenueBuilding;
        _taskRevenueMafia = RemoteParametersOverride.Instance.CommonInfo_TaskRevenueMafia;
        _taskRevenueVote = RemoteParametersOverride.Instance.CommonInfo_TaskRevenueVote;
        _taskRevenueResurrection = RemoteParametersOverride.Instance.CommonInfo_TaskRevenueResurrection;
        _taskRevenueSuperAbility = RemoteParametersOverride.Instance.CommonInfo_TaskRevenueSuperAbility;
        _taskRevenueTap = RemoteParametersOverride.Instance.CommonInfo_TaskRevenueTap;
        
        _infinitBuildingRevenueUpgradePriceCoef = RemoteParametersOverride.Instance.CommonInfo_InfinitBuildingRevenueUpgradePriceCoef;
        _infinitBuildingRevenueUpgradePriceFactor = RemoteParametersOverride.Instance.CommonInfo_InfinitBuildingRevenueUpgradePriceFactor;
        _infinitBuildingRevenueMultiplier = RemoteParametersOverride.Instance.CommonInfo_InfinitBuildingRevenueMultiplier;
        _buildingMafiaFactors =  RemoteParametersOverride.Instance.CommonInfo_BuildingMafiaFactors;
        _editPlayerCost = RemoteParametersOverride.Instance.CommonInfo_EditPlayerCost;

        _initCrystalls = RemoteParametersOverride.Instance.CommonInfo_InitCrystalls;
        // Writes straight into the running game's investor, so Game.Instance and its Investor must
        // be reachable whenever ApplyOverride runs with an active override, including through
        // Init.
        Game.Instance.Investor.Chance = RemoteParametersOverride.Instance.Investor_Chances;
        
        _disableLocalPurchaseCheck = RemoteParametersOverride.Instance.CommonInfo_DisableLocalPurchaseCheck;
    }
    
    /// <summary>
    /// Writes every value that ApplyOverride reads back into RemoteParametersOverride.Instance.
    /// Unlike ApplyOverride, it is not gated on Active, and it writes the tech group without
    /// checking for null. Any field added to one method needs the matching line in the other, or
    /// the round trip loses it.
    /// </summary>
    public void SaveCurrentState()
    {
        RemoteParametersOverride.Instance.CommonInfo_MafiaCoef = _mafiaCoef;
        RemoteParametersOverride.Instance.CommonInfo_MafiaTime = _mafiaTime;
        RemoteParametersOverride.Instance.CommonInfo_InitBalance = _initBalance;
        // Saves the _rpc seed, not the cached FastBigNumber. Applying this state again rebuilds
        // the cache from the same seed.
        RemoteParametersOverride.Instance.CommonInfo_Rpc = _rpc;
        RemoteParametersOverride.Instance.CommonInfo_RpcGrow = _rpcGrow;
        RemoteParametersOverride.Instance.CommonInfo_BundleChance = _bundleChance;
        RemoteParametersOverride.Instance.CommonInfo_BundleMultiplier = _bundleMultiplier;
        RemoteParametersOverride.Instance.CommonInfo_RpcUpgradeCost = _rpcUpgradeCost;
        RemoteParametersOverride.Instance.CommonInfo_RpcUpgradeCostGrow = _rpcUpgradeCostGrow;
        RemoteParametersOverride.Instance.CommonInfo_InvestorEveryMin = _investorEveryMin;
        RemoteParametersOverride.Instance.CommonInfo_InvestorEveryMax = _investorEveryMax;
        RemoteParametersOverride.Instance.CommonInfo_CrystalsForTutorial = _crystalsForTutorial;
        RemoteParametersOverride.Instance.CommonInfo_ResurrectionCapitalThreshold = _resurrectionCapitalThreshold;
        RemoteParametersOverride.Instance.CommonInfo_ResurrectionThresholdFactor = _resurrectionThresholdFactor;
        RemoteParametersOverride.Instance.CommonInfo_InvestorCrystallsForAdv = _investorCrystallsForAdv;
        RemoteParametersOverride.Instance.CommonInfo_InvestorHoursDoubleRevenueForAdv = _investorHoursDoubleRevenueForAdv;
        RemoteParametersOverride.Instance.CommonInfo_InvestorCrystallsForFree = _investorCrystallsForFree;
        RemoteParametersOverride.Instance.CommonInfo_InvestorFastMoneyTimeMinutes = _investorFastMoneyTimeMinutes;
        
        RemoteParametersOverride.Instance.CommonInfo_FiremanActivModeCheckEveryMin = _firemanActivModeCheckEveryMin;
        RemoteParametersOverride.Instance.CommonInfo_FiremanPassiveModeCheckEveryMin = _firemanPassiveModeCheckEveryMin;
        RemoteParametersOverride.Instance.CommonInfo_FiremanTimeoutBeforeNextFireMin = _firemanTimeoutBeforeNextFireMin;
        RemoteParametersOverride.Instance.CommonInfo_FiremanTimeoutOppositeMin = _firemanTimeoutOppositeMin;
        RemoteParametersOverride.Instance.CommonInfo_FiremanTimeoutBeforeNextFireMin2 = _firemanTimeoutBeforeNextFireMin2;
        RemoteParametersOverride.Instance.CommonInfo_FiremanChanceActiveMode = _firemanChanceActiveMode;
        RemoteParametersOverride.Instance.CommonInfo_FiremanChancePassiveMode = _firemanChancePassiveMode;
        RemoteParametersOverride.Instance.CommonInfo_FiremanMaxDurationHours = _firemanMaxDurationHours;
        RemoteParametersOverride.Instance.CommonInfo_FiremanDurationRange = _firemanDurationRange;
        RemoteParametersOverride.Instance.CommonInfo_FiremanStepTimeHours = _firemanStepTimeHours;
        // Arrays are stored by reference, so later edits to these arrays through either object
        // show up in both.
        RemoteParametersOverride.Instance.CommonInfo_FiremanBuildingDistribution = _firemanBuildingDistribution;
        RemoteParametersOverride.Instance.CommonInfo_FiremanCrystalsBuildingCoefs = _firemanCrystalsBuildingCoefs;
        RemoteParametersOverride.Instance.CommonInfo_FiremanCrystalsLevelCoefs = _firemanCrystalsLevelCoefs;
        RemoteParametersOverride.Instance.CommonInfo_FiremanTimeOverride = _firemanTimeOverride;
        RemoteParametersOverride.Instance.CommonInfo_FiremanCrystalsCoef = _firemanCrystalsCoef;
        RemoteParametersOverride.Instance.CommonInfo_PassiveRevenueFactors = _passiveRevenueFactors;
        RemoteParametersOverride.Instance.CommonInfo_GoldRainPrice = _goldRainPrice;
        RemoteParametersOverride.Instance.CommonInfo_ResetTimersPrice = _resetTimersPrice;
        RemoteParametersOverride.Instance.CommonInfo_DoubleRevenuePrice = _doubleRevenuePrice;

        RemoteParametersOverride.Instance.CommonInfo_ResurrectionPowerCoef = _resurrectionPowerCoef;
        RemoteParametersOverride.Instance.CommonInfo_ResurrectionPowerCoefAdditional = _resurrectionPowerCoefAdditional;
        RemoteParametersOverride.Instance.CommonInfo_ResurrectionTechPointsCoef = _resurrectionTechPointsCoef;
        RemoteParametersOverride.Instance.CommonInfo_ResurrectionTechPointsCoefAdditional = _resurrectionTechPointsCoefAdditional;
        
        // Always written, even when CardProgressionGoldUp is null. Saving a null GoldUp array
        // means a later ApplyOverride will skip the tech group and keep the asset values.
        RemoteParametersOverride.Instance.CommonInfo_Tech.CommonInfo_TechCardPriceFactor = _techCardPriceFactor;
        RemoteParametersOverride.Instance.CommonInfo_Tech.CardProgressionGoldUp = _cardProgressionGoldUp;
        RemoteParametersOverride.Instance.CommonInfo_Tech.CardProgressionGoldDown = _cardProgressionGoldDown;
        RemoteParametersOverride.Instance.CommonInfo_Tech.CardProgressionSimpleUp = _cardProgressionSimpleUp;
        RemoteParametersOverride.Instance.CommonInfo_Tech.CardProgressionSimpleDown = _cardProgressionSimpleDown;
        
        RemoteParametersOverride.Instance.CommonInfo_TaskRevenueAutocollect = _taskRevenueAutocollect;
        RemoteParametersOverride.Instance.CommonInfo_TaskRevenueBuilding = _taskRevenueBuilding;
        RemoteParametersOverride.Instance.CommonInfo_TaskRevenueMafia = _taskRevenueMafia;
        RemoteParametersOverride.Instance.CommonInfo_TaskRevenueVote = _taskRevenueVote;
        RemoteParametersOverride.Instance.CommonInfo_TaskRevenueResurrection = _taskRevenueResurrection;
        RemoteParametersOverride.Instance.CommonInfo_TaskRevenueSuperAbility = _taskRevenueSuperAbility;
        RemoteParametersOverride.Instance.CommonInfo_TaskRevenueTap = _taskRevenueTap;
        
        RemoteParametersOverride.Instance.CommonInfo_InfinitBuildingRevenueUpgradePriceCoef = _infinitBuildingRevenueUpgradePriceCoef;
        RemoteParametersOverride.Instance.CommonInfo_InfinitBuildingRevenueUpgradePriceFactor = _infinitBuildingRevenueUpgradePriceFactor;
        RemoteParametersOverride.Instance.CommonInfo_InfinitBuildingRevenueMultiplier = _infinitBuildingRevenueMultiplier;
        RemoteParametersOverride.Instance.CommonInfo_BuildingMafiaFactors = _buildingMafiaFactors;
        RemoteParametersOverride.Instance.CommonInfo_EditPlayerCost = _editPlayerCost;

        // Reads the investor chance from the live game rather than from a field here, which
        // mirrors the write in ApplyOverride and likewise needs Game.Instance.Investor to exist.
        RemoteParametersOverride.Instance.Investor_Chances = Game.Instance.Investor.Chance;
        RemoteParametersOverride.Instance.CommonInfo_InitCrystalls = _initCrystalls;
        
        RemoteParametersOverride.Instance.CommonInfo_DisableLocalPurchaseCheck = _disableLocalPurchaseCheck;
    }
        
    /// <summary>
    /// Serializable so Unity can store arrays of it in the asset and in the inspector. The field
    /// initializers give each new element Hours = 1 and Factor = 0.75.
    /// </summary>
    [Serializable]
    public class PassiveRevenueFactor {

        public float Hours = 1f;
        public float Factor = 0.75f;
    }
}
