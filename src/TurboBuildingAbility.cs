/*
 * While active, shows an animation, plays the workaholic animation and sets
 * BuildingInfo.TurboMultiplier to the level parameter. Each use time is also logged in a saved
 * history, and OnAbilityTurboBuilding is raised. OnEndUse hides the animation, resets the
 * multiplier to 1 and raises the event again.
 */
using I2.Loc;
using UnityEngine;

public class TurboBuildingAbility : SuperAbility
{
    [SerializeField]
    private GameObject _animation;

    public override int AbilityId
    {
        get { return 1; }
    }

    protected override float CooldownTechBonus
    {
        get { return TechCardManager.CooldownTurboBuildingsTimeBonus; }
    }

    public override string Profit(int level)
    {
        return string.Format(LocalizationManager.GetTermTranslation("SuperAbility/xN"), Provider.GetParameter(level));
    }

    protected override void Init()
    {
        Provider = new FileAbilityInfoProvider("Abilities/Turbo building");
    }

    protected override void OnUse()
    {
        _animation.SetActive(true);
        Game.Instance.DoWorkaholicAnimation();
        BuildingInfo.TurboMultiplier = Provider.GetParameter(Level > 0 ? Level : 1);
        Storage.Data saveData = Game.Storage.SaveData;
        // When the history holds exactly ten entries, the oldest is removed before adding, so a
        // list built here never grows past ten.
        if (saveData.TuboBuildingUsageHistory.Count == 10)
        {
            saveData.TuboBuildingUsageHistory.RemoveAt(0);
        }
        saveData.TuboBuildingUsageHistory.Add(CoreExtensions.Now);
        EventManager.OnAbilityTurboBuilding();
    }

    protected override void OnEndUse()
    {
        base.OnEndUse();
        _animation.SetActive(false);
        BuildingInfo.TurboMultiplier = 1;
        EventManager.OnAbilityTurboBuilding();
    }
}
