/*
 * While active, shows an animation and raises Game.BundleChanceMultiplier. OnEndUse hides the
 * animation and sets the multiplier back to 1.
 */
using I2.Loc;
using UnityEngine;

public class BundleChanceAbility : SuperAbility
{
    [SerializeField]
    private GameObject _animation;

    public override int AbilityId
    {
        get { return 3; }
    }

    protected override float CooldownTechBonus
    {
        get { return TechCardManager.CooldownBundleChanceTimeBonus; }
    }

    public override string Profit(int level)
    {
        return string.Format(LocalizationManager.GetTermTranslation("SuperAbility/xN"), Provider.GetParameter(level) * TechCardManager.ChanceAbilityBundleChanceBonus);
    }

    protected override void Init()
    {
        Provider = new FileAbilityInfoProvider("Abilities/Chance of money bundle");
    }

    protected override void OnUse()
    {

        _animation.SetActive(true);
        // The product is truncated here, but Profit shows it untruncated. A parameter of 3 with a
        // bonus of 1.5 applies 4 but displays 4.5.
        Game.BundleChanceMultiplier = (int)(Provider.GetParameter(Level)* TechCardManager.ChanceAbilityBundleChanceBonus);
    }

    protected override void OnEndUse()
    {
        base.OnEndUse();
        _animation.SetActive(false);
        Game.BundleChanceMultiplier = 1;
    }
}
