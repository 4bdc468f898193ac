using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The fire on the building on screen. While it burns the building earns nothing and taps pay
/// nothing; the view counts down the fire and offers the fireman, who puts it out at once for the
/// building's FiremanCrystals. It is shown (active) only while the building on screen burns.
/// </summary>
public class Fireman : MonoBehaviour
{
    [SerializeField] private Text _timer;
    [SerializeField] private Text _price;

    private BuildingInfo _buildingInfo;
    private Transform _building;

    private uint Price
    {
        get { return (uint) (_buildingInfo.FiremanCrystals * TechCardManager.FiremanPriceBonus); }
    }

    public static TimeSpan Duration(BuildingInfo buildingInfo)
    {
        return buildingInfo.FiremanDuration;
    }

    /// <summary>
    /// A new fire may start only with no boss fight and no fire on screen.
    /// </summary>
    public bool CanRunNow()
    {
        return !Game.Instance.Boss.Active && !isActiveAndEnabled;
    }

    public void Init(BuildingInfo buildingInfo, Transform building)
    {
        if (!buildingInfo.FiremanIsActive)
        {
            Hide(building);
            return;
        }
        _buildingInfo = buildingInfo;
        _building = building;
        _price.text = Price.ToString();
        UpdateTimer();
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            SoundManager.PlayFireShow();
            SoundManager.PlayFireSiren(true);
        }
    }

    /// <summary>
    /// Hides the fire only when it is shown on that building.
    /// </summary>
    public void Hide(Transform building)
    {
        if (building != _building || !gameObject.activeSelf)
            return;
        gameObject.SetActive(false);
        SoundManager.PlayFireSiren(false);
        _buildingInfo = null;
        _building = null;
    }

    private void Update()
    {
        if (_buildingInfo == null)
            return;
        if (!_buildingInfo.FiremanIsActive)
        {
            Hide(_building);
            return;
        }
        UpdateTimer();
    }

    private void UpdateTimer()
    {
        _timer.SetTextIfChanged((_buildingInfo.FiremanBeginWork + Duration(_buildingInfo) - CoreExtensions.Now).ToProgressTime());
    }

    [UsedImplicitly]
    public void CallFireman()
    {
        uint price = Price;
        if (Game.Storage.Crystals < price)
        {
            BuyTutor.ShowMissing(transform, BuyTutor.Currency.Crystalls, null, price - Game.Storage.Crystals);
            return;
        }
        Game.Storage.Crystals -= price;
        // A cleared start ends the fire, as Game does for fires over the limit.
        _buildingInfo.FiremanBeginWork = default(DateTime);
        Game.Storage.SaveData.FiremanWasHere = true;
        Game.Storage.Save(false);
        GoogleAchievementsController.ReportFireman();
        Hide(_building);
    }
}
