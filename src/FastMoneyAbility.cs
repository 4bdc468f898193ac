/*
 * Pays out instantly by dropping one money chest. The chest holds the revenue that every built
 * building would earn over a number of seconds. OnUse passes the level parameter, and the static
 * Use lets other code trigger the same payout for any duration.
 */
using BigNumber;
using I2.Loc;

public class FastMoneyAbility : SuperAbility
{
    public override int AbilityId
    {
        get { return 0; }
    }

    protected override float CooldownTechBonus
    {
        get { return TechCardManager.CooldownFastMoneyTimeBonus; }
    }

    public override string Profit(int level)
    {
        int secs = (int)(Provider.GetParameter(level)*TechCardManager.RevenueAbilityFastMoneyBonus);

        return secs.SecondsToShortTime();
    }

    protected override void Init()
    {
        Provider = new FileAbilityInfoProvider("Abilities/Fast money");
    }

    protected override void OnUse()
    {
        Use(Provider.GetParameter(Level));
    }

    public static void Use(int seconds)
    {
        // The tech bonus is applied here, so callers pass unscaled seconds. Profit shows the same
        // scaled figure.
        seconds = (int)(seconds*TechCardManager.RevenueAbilityFastMoneyBonus);
        FastBigNumber revenue = 0;
        for (int i = 0; i < Game.Instance.BuildingInfos.Length; i++)
        {
            // Buildings at level 0 are skipped and add no revenue.
            if (Game.Instance.BuildingInfos[i].Level == 0)
                continue;
            revenue += Game.Instance.BuildingInfos[i].GetRevenueForTime(CoreExtensions.Now, seconds);
        }
        Game.Instance.DropMoneyChest(revenue);
    }
}
