/*
 * Builds a cost-sorted catalogue of player upgrades and shows the cheapest ten still available in
 * fixed list slots, with the tap upgrade always in the first slot. Init gathers price, revenue and
 * auto-collect upgrades for every building plus the global revenue upgrades, then adds generated
 * revenue levels above the configured ones. UpdateList runs on each enable: it creates the slots
 * on first use, fills slot 0 with the tap upgrade and lets DrawItems fill the rest. When fewer
 * than ten remain, another batch of levels is generated and the list is redrawn. DrawItems reads
 * the catalogue, so Init must run before the view is enabled.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JetBrains.Annotations;

// ReSharper disable once CheckNamespace

public class PlayerUpgradesView : MonoBehaviour
{
    [SerializeField]
    private Transform _template;
    [SerializeField]
    private BottonPanelSeparator _separatorTemplate;

    private Dropdown _dropdown;
    private MetaItem[] _allPlayerUpgrades;

    private RectTransform _transform;
    private GameObject _separator;
    private PlayerUpgradeItem[] _itemObjects;
    /// <summary>
    /// Per building index, the last revenue upgrade generated so far; its cost and level seed the
    /// next generated batch for that building.
    /// </summary>
    private MetaItem[] _lastInfiniteUpgrade;
    
    public enum MetaItemType
    {
        UpgrateTap,
        UpgradePrice,
        UpgradeRevenue,
        UpgradeRevenueAll,
        AutoCollect,
        UpgradeAbilityFastMoney,
        UpgradeAbilityTurboBuilding,
        UpgradeAbilityAutoclick,
        UpgradeAbilityBundleChance,
        UpgradeAbilityHandOfMidas
    }
    
    public struct MetaItem
    {
        public MetaItemType Type;
        public BigNumber.FastBigNumber Cost;
        public int UpgradeLevel;
        public BuildingInfo BuildingInfo;
        public SuperAbility Ability;

        public override string ToString()
        {
            return string.Format("{0} lvl:{1} {2}", Type, UpgradeLevel, Cost.MoneyFormat(true));
        }
    }
    
    /// <summary>
    /// Returns the first slot showing an upgrade of the given type, or null when none matches; the
    /// slots must already exist from UpdateList.
    /// </summary>
    public PlayerUpgradeItem GetUpgradeItem(MetaItemType selector)
    {
        for(var i = 0 ; i < _itemObjects.Length; i++)
        {
            if(_itemObjects[i].MetaItem.Type != selector)
                continue;
            return _itemObjects[i];
        }
        return null;
    }

    public int UpgradeCountMultiplier
    {
        get { return Game.Storage.SaveData.PlayerUpgradeCountMultiplier; }
        set { Game.Storage.SaveData.PlayerUpgradeCountMultiplier = value; }
    }

    /// <summary>
    /// Count waiting for CreateItem to apply to the dropdown; -1 afterwards means nothing is
    /// pending, and its initial 0 matches no case in SetUpgradesCountMultiplierDropdown.
    /// </summary>
    private int _dropdownValue;

    public void Init()
    {
        var buildingInfos = Game.Instance.BuildingInfos;
        var upgrades = new List<MetaItem>(100);
        _lastInfiniteUpgrade = new MetaItem[buildingInfos.Length];
        for (int i = 0; i < buildingInfos.Length; i++)
        {
            var item = new MetaItem();
            // Levels start at 1, so a count of 4 yields levels 1, 2 and 3.
            for (int j = 1; j < buildingInfos[i].PriceUpgradesCount(); j++)
            {
                item = new MetaItem
                {
                    BuildingInfo = buildingInfos[i],
                    Type = MetaItemType.UpgradePrice,
                    Cost = buildingInfos[i].GetPriceUpgradeCost(j),
                    UpgradeLevel = j
                };
                upgrades.Add(item);
            }
            for (int j = 1; j < buildingInfos[i].RevenueUpgradesCount(); j++)
            {
                item = new MetaItem
                {
                    BuildingInfo = buildingInfos[i],
                    Type = MetaItemType.UpgradeRevenue,
                    Cost = buildingInfos[i].GetRevenueUpgradeCost(j),
                    UpgradeLevel = j
                };
                upgrades.Add(item);
            }
            // Takes the most recently added item, which is the building's top revenue level
            // whenever its revenue loop added any.
            _lastInfiniteUpgrade[i] = upgrades[upgrades.Count - 1];
            
            item = new MetaItem
            {
                BuildingInfo = buildingInfos[i],
                Type = MetaItemType.AutoCollect,
                Cost = buildingInfos[i].GetAutoCollectPrice()
            };
            upgrades.Add(item);
        }
        var playerInfo = Game.Instance.PlayerInfo;
        for (int i = 1; i < playerInfo.RevenueUpgradesAllCount(); i++)
        {
            var item = new MetaItem
            {
                Type = MetaItemType.UpgradeRevenueAll,
                Cost = playerInfo.GetRevenueUpgradeAllCost(i),
                UpgradeLevel = i
            };
            upgrades.Add(item);
        }
        
        upgrades.Sort(Comparison);
        
        _allPlayerUpgrades = upgrades.ToArray();

        // Generates a first batch of extra revenue levels for building indices 0 to 9.
        for (var i = 0; i < 10; i++)
        {
            CalacNextRevenueBatch(i, true);
        }   

        upgrades.Clear();
    }

    private void CalacNextRevenueBatch(int idx,bool init = false)
    {
        // endLevel is exclusive. On init it is 4 plus the length of the building's saved revenue
        // level array, and if the next level already reaches it nothing is added. Otherwise it is
        // 4 past the next level: with the last generated level 7, levels 8 to 11 are added.
        var endLevel = 4;
        var lastCost = _lastInfiniteUpgrade[idx].Cost;
        var level = _lastInfiniteUpgrade[idx].UpgradeLevel + 1;

        if(init)
            endLevel = endLevel + Game.Instance.BuildingInfos[idx].State.RevenueUpgradeLevel.Length;
        else
            endLevel += level;

        float coef = Game.Storage.Defaults.InfinitBuildingRevenueUpgradePriceCoef;
        var upgrades = new List<MetaItem>(endLevel);
        upgrades.AddRange(_allPlayerUpgrades);
        // Each cost is the previous cost times the coefficient rounded up, and the coefficient
        // grows by the factor each step: with cost 100, coefficient 1.2 and factor 1.5, costs are
        // 200, then 400 (1.8 rounds to 2), then 1200 (2.7 rounds to 3).
        for (; level < endLevel; level++)
        {
            MetaItem item;
            item = new MetaItem
            {
                BuildingInfo = Game.Instance.BuildingInfos[idx],
                Type = MetaItemType.UpgradeRevenue,
                Cost = lastCost * (Mathf.CeilToInt(coef)),
                UpgradeLevel = level
            };
            upgrades.Add(item);
            coef = coef * (Game.Storage.Defaults.InfinitBuildingRevenueUpgradePriceFactor);
            lastCost = item.Cost;
            _lastInfiniteUpgrade[idx] = item;
        }
        // Re-sorts the whole catalogue by cost alone, without the level tie-break that Comparison
        // applies.
        upgrades.Sort((m1, m2) => m1.Cost.CompareTo(m2.Cost));
        _allPlayerUpgrades = upgrades.ToArray();
    }

    public static int Comparison(MetaItem a, MetaItem b)
    {
        var byCost = a.Cost.CompareTo(b.Cost);
        if (byCost != 0)
            return byCost;
        return a.UpgradeLevel.CompareTo(b.UpgradeLevel);
    }

    public static int AbilityComparison(MetaItem a, MetaItem b)
    {
        return a.Ability.AbilityId.CompareTo(b.Ability.AbilityId);
    }

    private void Awake()
    {
        _transform = (RectTransform) transform;
    }

    private void OnEnable()
    {
        UpdateList();
    }

    private void OnDisable()
    {
    }

    public void UpdateList()
    {
        if (_itemObjects == null)
        {
            // One tap slot plus ten upgrade slots. The separator is created just before slot 1, so
            // it sits between the tap slot and the rest.
            var count = 11;
            _itemObjects = new PlayerUpgradeItem[count];
            for (var i = 0; i < count; i++)
            {
                GameObject go;
                if (i == 1)
                {
                    go = Instantiate(_separatorTemplate).gameObject;
                    go.GetComponent<BottonPanelSeparator>().SetPlayerUpgrades();
                    go.transform.SetParent(_transform);
                    go.transform.localScale = Vector3.one;
                    go.transform.SetAsLastSibling();
                    _separator = go;
                }
                go = Instantiate(_template).gameObject;
                _itemObjects[i] = go.GetComponent<PlayerUpgradeItem>();
                _itemObjects[i].SetDelay(i);
                go.transform.SetParent(_transform);
                go.transform.localScale = Vector3.one;
                go.transform.SetAsLastSibling();
            }
        }

        MetaItem info;
        info = new MetaItem
        {
            Cost = Game.Storage.RevenuePerClickCost,
            Type = MetaItemType.UpgrateTap,
            UpgradeLevel = (int) Game.Storage.TapLevel
        };
        CreateItem(info, 0);
        
        var idx = DrawItems();
        
        // Fewer than ten means the catalogue ran short, so one more batch for buildings 0 to 9 is
        // generated and the slots are drawn again, once per call.
        if(idx < 10)
        {
            for (var i = 0; i < 10; i++)
            {
                CalacNextRevenueBatch(i, false);
            }
            idx = DrawItems();
        }

        // Between one and ten items is the separator's normal state.
        if (idx > 0 && !_separator.activeSelf)
            _separator.SetActive(true);
        else if (idx == 0 && _separator.activeSelf)
            _separator.SetActive(false);

        for (var i = idx + 1; i < _itemObjects.Length; i++)
        {
            _itemObjects[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Walks the sorted catalogue, skips owned upgrades and fills slots 1 to 10 in cost order;
    /// returns how many slots were filled.
    /// </summary>
    private int DrawItems()
    {
        MetaItem info;
        
        var idx = 0;
        for (var i = 0; i < _allPlayerUpgrades.Length; i++)
        {
            info = _allPlayerUpgrades[i];
            switch (info.Type)
            {
                // Price, revenue and global revenue items are skipped when the level check for
                // their level returns true; auto-collect items are skipped once the building
                // already collects automatically.
                case MetaItemType.UpgradePrice:
                    bool priceUpgradeLevelMax = info.BuildingInfo.GetPriceUpgradeLevel(info.UpgradeLevel);
                    if (priceUpgradeLevelMax)
                        continue;
                    break;
                case MetaItemType.UpgradeRevenue:
                    bool revenueUpgradeLevelMax = info.BuildingInfo.GetRevenueUpgradeLevel(info.UpgradeLevel);
                    if (revenueUpgradeLevelMax)
                        continue;
                    break;
                case MetaItemType.UpgradeRevenueAll:
                    bool revenueUpgradeAllLevelMax = Game.Instance.PlayerInfo.GetRevenueUpgradeAllLevel(info.UpgradeLevel);
                    if (revenueUpgradeAllLevelMax)
                        continue;
                    break;
                case MetaItemType.AutoCollect:
                    if (info.BuildingInfo.Autocollect)
                        continue;
                    break;
                case MetaItemType.UpgradeAbilityFastMoney:
                case MetaItemType.UpgradeAbilityTurboBuilding:
                case MetaItemType.UpgradeAbilityAutoclick:
                case MetaItemType.UpgradeAbilityBundleChance:
                case MetaItemType.UpgradeAbilityHandOfMidas:
                    // The ability types are consecutive in the enum, so subtracting the first one
                    // gives an index from 0 to 4 into the stored ability levels. Only the level
                    // one above the stored level is shown: a stored 2 shows only the level 3 item.
                    var abilityIdx = (int) info.Type - (int) MetaItemType.UpgradeAbilityFastMoney;
                    if (Game.Storage.SuperAbilityLevel[abilityIdx]+1 != info.UpgradeLevel)
                        continue;
                    break;
                default:
                    // Tap items are never added to the catalogue by Init or CalacNextRevenueBatch,
                    // so only a type without a case gets here.
                    throw new ArgumentOutOfRangeException();
            }
            // Offset by one because slot 0 belongs to the tap upgrade.
            CreateItem(info, idx + 1);
            idx++;
            if (idx == 10)
                break;
        }

        return idx;
    }

    [UsedImplicitly]
    public void SetUpgradesCountMultiplier(int idx)
    {
        // Maps dropdown index to count: 0 gives 25, 1 gives 10, 2 gives 5 and 3 gives 1. Any other
        // index keeps the old count but still saves and raises the change event.
        switch (idx)
        {
            case 3:
                UpgradeCountMultiplier = 1;
                break;
            case 2:
                UpgradeCountMultiplier = 5;
                break;
            case 1:
                UpgradeCountMultiplier = 10;
                break;
            case 0:
                UpgradeCountMultiplier = 25;
                break;
        }
        Game.Storage.Save(false);
        EventManager.OnPlayerUpgradeCountChanged();
    }

    public void SetUpgradesCountMultiplierDropdown(int count)
    {
        // Until the tap slot has been drawn there is no dropdown, so the count is kept for
        // CreateItem to apply.
        if (_dropdown == null)
        {
            _dropdownValue = count;
            return;
        }
        // This is the reverse of SetUpgradesCountMultiplier's mapping. 999 picks the same index as
        // 25, and other counts leave the dropdown unchanged.
        switch (count)
        {
            case 1:
                _dropdown.value = 3;
                break;
            case 5:
                _dropdown.value = 2;
                break;
            case 10:
                _dropdown.value = 1;
                break;
            case 25:
                _dropdown.value = 0;
                break;
            case 999: 
                _dropdown.value = 0;
                break;
        }
    }

    private void CreateItem(MetaItem info, int idx)
    {
        var item = _itemObjects[idx].GetComponent<PlayerUpgradeItem>();
        // The tap slot owns the dropdown. A pending count is applied before the listener is wired,
        // and runtime listeners are removed before one is added, so repeated UpdateList calls
        // don't stack listeners.
        if (info.Type == MetaItemType.UpgrateTap)
        {
            _dropdown = item.Dropdown;
            if (_dropdownValue >= 0)
                SetUpgradesCountMultiplierDropdown(_dropdownValue);
            _dropdownValue = -1;
            
            _dropdown.onValueChanged.RemoveAllListeners();
            _dropdown.onValueChanged.AddListener(SetUpgradesCountMultiplier);
        }
        item.Init(info);
    }
}
