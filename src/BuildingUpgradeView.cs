using System;
using BigNumber;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The panel of the building on screen: its level, the purchase of the next UpgradeCountMultiplier
/// levels (one level while unbought) and the collection of its revenue by hand. Levels that reach
/// the first level of the next base level (25, 50, 75, 100, 200...) go through the boss: their
/// price is reserved from the balance for the fight, and the boss hands back the level won.
/// </summary>
public class BuildingUpgradeView : MonoBehaviour
{
    [SerializeField] private Text _title;
    [SerializeField] private Text _level;
    [SerializeField] private Text _buyLabel;
    [SerializeField] private Text _costLabel;
    [SerializeField] private Button _buyButton;
    [SerializeField] private Dropdown _dropdown;

    /// <summary>The count of each dropdown index: index 0 is the largest multiplier, as in PlayerUpgradesView.</summary>
    private static readonly int[] Multipliers = { 25, 10, 5, 1 };

    public int UpgradeCountMultiplier
    {
        get { return Game.Storage.SaveData.BuildingUpgradeCountMultiplier; }
        set { Game.Storage.SaveData.BuildingUpgradeCountMultiplier = value; }
    }

    private void OnEnable()
    {
        EventManager.MoneyChanged += UpdateView;
        EventManager.BuildingChanged += UpdateView;
        EventManager.BuildingUpgraded += OnBuildingUpgraded;
        _dropdown.onValueChanged.RemoveAllListeners();
        _dropdown.onValueChanged.AddListener(SetUpgradesCountMultiplier);
        UpdateView();
    }

    private void OnDisable()
    {
        EventManager.MoneyChanged -= UpdateView;
        EventManager.BuildingChanged -= UpdateView;
        EventManager.BuildingUpgraded -= OnBuildingUpgraded;
    }

    private void OnBuildingUpgraded(BuildingInfo buildingInfo, bool upgradedNow)
    {
        UpdateView();
    }

    private void UpdateView()
    {
        var buildingInfo = Game.Instance.BuildingCurrent();
        int count = Count(buildingInfo);
        var price = Price(buildingInfo, count);
        _title.SetTextIfChanged(LocalizationManager.GetTermTranslation(buildingInfo.BuildingName));
        _level.SetTextIfChanged(string.Format(LocalizationManager.GetTermTranslation("BuildingUpgradeView/Lvl"), buildingInfo.Level));
        _buyLabel.SetTextIfChanged(buildingInfo.Level == 0
            ? LocalizationManager.GetTermTranslation("BuildingUpgradeView/Buy")
            : count > 1
                ? string.Format(LocalizationManager.GetTermTranslation("BuildingUpgradeView/UpgradeXn"), count)
                : LocalizationManager.GetTermTranslation("BuildingUpgradeView/Upgrade"));
        _costLabel.SetTextIfChanged(price.MoneyFormat());
        _buyButton.interactable = Game.Storage.Balance >= price;
    }

    private int Count(BuildingInfo buildingInfo)
    {
        return buildingInfo.Level == 0 ? 1 : UpgradeCountMultiplier;
    }

    private static FastBigNumber Price(BuildingInfo buildingInfo, int count)
    {
        FastBigNumber price = 0;
        for (int i = 0; i < count; i++)
        {
            price += buildingInfo.GetBuildingPrice(buildingInfo.Level + i);
        }
        return price;
    }

    [UsedImplicitly]
    public void OnBuy()
    {
        if (Game.Instance.Boss.Active)
            return;
        var buildingInfo = Game.Instance.BuildingCurrent();
        int count = Count(buildingInfo);
        var price = Price(buildingInfo, count);
        if (Game.Storage.Balance < price)
            return;
        if (buildingInfo.Level > 0 &&
            buildingInfo.Level + count >= BuildingInfo.GetFirstLevelOfBaseLevel(buildingInfo.BaseLevel + 1))
        {
            Game.Storage.BalanceReservation = price;
            Game.Instance.Boss.Init(buildingInfo, Upgrade);
            return;
        }
        Upgrade(buildingInfo, buildingInfo.Level + count);
    }

    /// <summary>
    /// Raises the building to level and charges the levels gained; after a boss fight the
    /// reservation is released first.
    /// </summary>
    private void Upgrade(BuildingInfo buildingInfo, int level)
    {
        var price = Price(buildingInfo, level - buildingInfo.Level);
        Game.Storage.BalanceReservation = null;
        if (Game.Storage.Balance < price)
            return;
        bool bought = buildingInfo.Level == 0;
        int baseLevel = buildingInfo.BaseLevel;
        Game.Storage.Balance -= price;
        buildingInfo.Level = level;
        if (bought)
            buildingInfo.SaveBeginGenerating();
        Game.Storage.Save(false);
        SoundManager.PlayBuyBuildingUpgradeClick();
        EventManager.OnBuildingUpgraded(buildingInfo, bought || buildingInfo.BaseLevel != baseLevel);
        EventManager.OnCheckTasks();
    }

    /// <summary>
    /// Collects the revenue when it is ready; before that, offers to collect it early for
    /// crystals.
    /// </summary>
    [UsedImplicitly]
    public void Collect()
    {
        var buildingInfo = Game.Instance.BuildingCurrent();
        if (buildingInfo.Level == 0 || buildingInfo.Autocollect || buildingInfo.FiremanIsActive)
            return;
        if (buildingInfo.NeedCollection)
        {
            buildingInfo.Collect(false, true);
            Game.Instance.ShowExplodeBig();
            SoundManager.PlayCollectClick();
        }
        else
        {
            Game.Instance.EarlyCollectView.Show(buildingInfo);
        }
    }

    [UsedImplicitly]
    public void SetUpgradesCountMultiplier(int idx)
    {
        if (idx < 0 || idx >= Multipliers.Length)
            return;
        UpgradeCountMultiplier = Multipliers[idx];
        Game.Storage.Save(false);
        UpdateView();
    }

    public void SetUpgradesCountMultiplierDropdown(int count)
    {
        int idx = Array.IndexOf(Multipliers, count == 999 ? 25 : count);
        if (idx >= 0)
            _dropdown.value = idx;
    }
}
