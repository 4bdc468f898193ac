/*
 * While active, shows an animation and sets Storage.RpcMidasMultiplier to the level parameter,
 * with no tech bonus. OnEndUse sets it back to 1. Both changes raise OnAbilityMidas so listeners
 * can read the new value.
 */
using I2.Loc;
using UnityEngine;

public class HandOfMidasAbility : SuperAbility
{
    [SerializeField]
    private GameObject _animation;

    public override int AbilityId
    {
        get { return 4; }
    }

    protected override float CooldownTechBonus
    {
        get { return TechCardManager.CooldownGoldenRainTimeBonus; }
    }

    public override string Profit(int level)
    {
        return string.Format(LocalizationManager.GetTermTranslation("SuperAbility/xN"), Provider.GetParameter(level));
    }

    protected override void Init()
    {
        Provider = new FileAbilityInfoProvider("Abilities/Hand of Midas");
    }

    protected override void OnUse()
    {
        _animation.SetActive(true);
        Storage.RpcMidasMultiplier = Provider.GetParameter(Level);
        EventManager.OnAbilityMidas();
    }

    protected override void OnEndUse()
    {
        base.OnEndUse();
        _animation.SetActive(false);
        Storage.RpcMidasMultiplier = 1;
        EventManager.OnAbilityMidas();
    }
}
