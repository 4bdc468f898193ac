/*
 * Plays the city's economy through a new City for each test: taps, building choice, upgrades,
 * collection, the boss, fires, offline income, abilities and the lab. It mixes command lines with
 * direct calls and field sets on the game's objects. Away quits and moves the device clock forward
 * by reflection, so the next City.Start sees hours pass and pays offline income. Most checks trace
 * exact money amounts from the $10000 balance a new city starts with.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BigNumber;
using UnityEngine;
using Xunit;
using Type = PlayerUpgradesView.MetaItemType;

/// <summary>J2-J10, the city's economy, through the start's scenes and commands and the game's handlers.</summary>
public class EconomyTests : IDisposable
{
    readonly City _city = new City();

    static Storage S => Game.Storage;
    static Game G => Game.Instance;
    static BuildingInfo B(int i) => G.BuildingInfos[i];
    /// <summary>
    /// Returns the first active component of that type, or null when none is in the scene.
    /// </summary>
    static T Find<T>() where T : Component => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>Runs the commands; returns what they printed (a command the start cannot carry out fails the test).</summary>
    string Run(params string[] lines) => _city.Run(lines);

    /// <summary>
    /// Works like Assert.Contains, but prints the whole screen when it fails.
    /// </summary>
    static void Shows(string part, string screen) => Assert.True(screen.Contains(part), "not on screen: " + part + "\n" + screen);

    /// <summary>Balance and capital the test chooses.</summary>
    static void Rich(long money = 1000000000000L)
    {
        // Balance and capital get the same amount, so later comparisons start level.
        S.Balance = new FastBigNumber(money);
        S.Capital = new FastBigNumber(money);
    }

    /// <summary>The player quits and the device clock moves on (Start starts the game again).</summary>
    void Away(double hours)
    {
        // Quit writes the saves before the clock moves.
        _city.Quit();
        foreach (var b in G.BuildingInfos) b.Deinit();
        var clock = typeof(CoreExtensions).GetField("_deviceBase", BindingFlags.NonPublic | BindingFlags.Static);
        // CoreExtensions' private static device base is pushed ahead, so Now jumps by the hours on
        // the next start.
        clock.SetValue(null, ((DateTime)clock.GetValue(null)).AddHours(hours));
    }

    public void Dispose() => _city.Dispose();

    [Fact]
    public void J2_TapsEarnTheTapRevenueAndNowAndThenABundle()
    {
        // ×5 makes bundles frequent enough to expect at least one in 20 taps.
        Game.BundleChanceMultiplier = 5; // bundles a good deal more often than now and then
        Run(Enumerable.Repeat("tap", 20).ToArray());
        Assert.Equal(20, S.SaveData.Statistics.TapCount);
        // $1 a tap; a bundle pays 20 taps' worth.
        var gain = FastBigNumber.ToInt32(S.Balance) - 10000;
        // 20 taps with k bundles gain 20 + 19k, since a bundle adds 19 on top of its own tap. So
        // at least one bundle is needed and the rest must be a multiple of 19; two bundles give
        // 58.
        Assert.True(gain > 20 && gain < 400 && (gain - 20) % 19 == 0, "gain " + gain);
        // Nothing was spent, so the capital equals the balance.
        Assert.Equal(S.Balance, S.Capital);
    }

    [Fact]
    public void J3_NextAndPrevWrapAtTheBuildingsOnOfferAndTheSelectorPicksOne()
    {
        Rich(1000000);
        Run("call BuildingUpgradeView.OnBuy", "call BuildingView.OnNextBuildingPressed", "wait 1",
            "call BuildingUpgradeView.OnBuy", "call BuildingView.OnNextBuildingPressed", "wait 1");
        // Two buildings bought put three on offer, 0 to 2. Next from 2 wraps to 0, and Prev from 0
        // wraps to 2.
        Assert.Equal(2, G.CurrentBuildingIndex); // the Hotel, next to buy
        Run("call BuildingView.OnNextBuildingPressed", "wait 1");
        Assert.Equal(0, G.CurrentBuildingIndex);
        Run("call BuildingView.OnPrevBuildingPressed", "wait 1");
        Assert.Equal(2, G.CurrentBuildingIndex);
        Run("call BuildingView.OnPrevBuildingPressed", "wait 1", "call BuildingView.OnPrevBuildingPressed", "wait 1");
        Assert.Equal(0, G.CurrentBuildingIndex);
        Shows("BuildingUpgradeView/title: Hotel", Run("call BuildingSelector/Hotel.OnClick", "wait 1", "screen"));
        Assert.Equal(2, G.CurrentBuildingIndex);
        // A second icon tapped during the slide waits as the arrows do.
        Shows("BuildingUpgradeView/title: Delivery Service", Run("call \"BuildingSelector/Delivery Service.OnClick\"", "call \"BuildingSelector/Trade Center.OnClick\"", "wait 1", "screen"));
        // Only the first icon's building, index 0, is shown after the wait.
        Assert.Equal(0, G.CurrentBuildingIndex);
    }

    [Fact]
    public void J4_UpgradesListBuysTapLevelsAndBuildingUpgradesForTheirPrice()
    {
        Rich(3000000);
        Run("call BuildingUpgradeView.OnBuy", "call PanelManager.ShowPanel \"[P] Upgrades\"", "wait 1");
        var view = G.PlayerUpgradesView;
        Run("call template(Clone).OnBuy", "call PlayerUpgradesView.SetUpgradesCountMultiplier 2", "wait 1");
        // x1 takes the tap level to 2 and x5 takes it to 7. Setting 0 then buys up to 32.
        Assert.Equal(2u, S.TapLevel);
        Shows("buyLabel: Upgrade x5", Run("screen"));
        Run("call template(Clone).OnBuy", "call PlayerUpgradesView.SetUpgradesCountMultiplier 0", "wait 1", "call template(Clone).OnBuy", "wait 1");
        Assert.Equal(32u, S.TapLevel);
        Shows("rpc: $142/tap", Run("screen"));

        foreach (var type in new[] { Type.UpgradePrice, Type.UpgradeRevenue, Type.UpgradeRevenueAll, Type.AutoCollect })
        {
            var item = view.GetUpgradeItem(type);
            var before = S.Balance;
            var cost = item.MetaItem.Cost;
            item.OnBuy();
            // Each of the four items costs exactly its shown price.
            Assert.Equal(before - cost, S.Balance);
        }
        Assert.True(B(0).GetPriceUpgradeLevel(1) && B(0).GetRevenueUpgradeLevel(1) && B(0).Autocollect);
        Assert.True(G.PlayerInfo.GetRevenueUpgradeAllLevel(1));
        Shows("rps: $80/s", Run("wait 1", "screen")); // $20/s, x2 for the building, x2 for all

        // A building's levels at x5 through its own view; an upgrade dearer than the balance is refused.
        Run("call BuildingUpgradeView.SetUpgradesCountMultiplier 2", "call BuildingUpgradeView.OnBuy");
        // At x5, the building's own view takes level 1 to 6.
        Assert.Equal(6, B(0).Level);
        // With only $100, the tap upgrade and the building buy are both refused, and the balance
        // stays put.
        S.Balance = new FastBigNumber(100);
        var tap = view.GetUpgradeItem(Type.UpgrateTap);
        tap.OnBuy();
        Run("call BuildingUpgradeView.OnBuy");
        Assert.Equal(32u, S.TapLevel);
        Assert.Equal(6, B(0).Level);
        Assert.Equal(new FastBigNumber(100), S.Balance);

        // A device whose locale writes decimals with a comma reads the price upgrade's x0.9 as the others do.
        var price = B(0).GetBuildingPrice();
        // Comma decimals and dot groups. The restart reloads the tables, and the price must match
        // the one read before.
        CultureInfo.CurrentCulture = new CultureInfo("") { NumberFormat = { NumberDecimalSeparator = ",", NumberGroupSeparator = "." } };
        _city.Restart();
        Assert.Equal(price, B(0).GetBuildingPrice());
    }

    [Fact]
    public void GeneratedRevenueUpgradesGoOnFromTheBuildingsOwnLastLevelAndPrice()
    {
        // Every upgrade of the tables bought: the list offers the generated ones, the first after the table's last.
        foreach (var b in G.BuildingInfos)
        {
            for (int j = 1; j < 6; j++) { b.SetPriceUpgradeLevel(j); b.SetRevenueUpgradeLevel(j); }
            b.Autocollect = true;
        }
        for (int j = 1; j < 6; j++) G.PlayerInfo.SetRevenueUpgradeAllLevel(j);
        Run("call PanelManager.ShowPanel \"[P] Upgrades\"", "wait 1");
        var item = G.PlayerUpgradesView.GetUpgradeItem(Type.UpgradeRevenue).MetaItem;
        // The first generated revenue upgrade is level 6, priced at 75 times the table's level-5
        // cost.
        var cost = B(0).GetRevenueUpgradeCost(5) * 75;
        Assert.True(item.BuildingInfo == B(0) && item.UpgradeLevel == 6 && item.Cost == cost, item.ToString());

        // Those bought too: the next batch goes on from each building's level 9.
        foreach (var b in G.BuildingInfos)
            for (int j = 6; j < 10; j++) b.SetRevenueUpgradeLevel(j);
        Run("call PanelManager.CloseAll", "wait 1", "call PanelManager.ShowPanel \"[P] Upgrades\"", "wait 1");
        item = G.PlayerUpgradesView.GetUpgradeItem(Type.UpgradeRevenue).MetaItem;
        // Levels 7 to 10 multiply the cost by 83, 91, 100 and 75 in turn.
        cost = cost * 83 * 91 * 100 * 75;
        Assert.True(item.BuildingInfo == B(0) && item.UpgradeLevel == 10 && item.Cost == cost, item.ToString());
    }

    [Fact]
    public void J5_RevenueIsCollectedByHandWhenDueAndByItselfOnceAutocollectIsBought()
    {
        Run("call BuildingUpgradeView.OnBuy", "call BuildingUpgradeView.Collect");
        // Buying the first building takes $10000 to $5000.
        Assert.Equal(new FastBigNumber(5000), S.Balance); // not due yet: the early collect offer instead
        Assert.True(Find<EarlyCollectView>() != null);
        Run("call EarlyCollectView.Cancel", "wait 3", "call BuildingUpgradeView.Collect");
        // After 3 s the collect pays $60. The capital reads 10060 because spending never lowered
        // it.
        Assert.Equal(new FastBigNumber(5060), S.Balance);
        Assert.Equal(new FastBigNumber(10060), S.Capital);

        Rich(100000);
        Run("call PanelManager.ShowPanel \"[P] Upgrades\"", "wait 1");
        G.PlayerUpgradesView.GetUpgradeItem(Type.AutoCollect).OnBuy();
        // Autocollect costs half of $100000. In 10 s there are three 3-s collections of $60, which
        // is $180.
        Assert.Equal(new FastBigNumber(50000), S.Balance);
        Run("wait 10");
        Assert.Equal(new FastBigNumber(50180), S.Balance);

        // Double revenue bought four hours ago, an ad's double revenue that ended a minute ago: x2, no more.
        S.SaveData.RevenueX2End24Hours = CoreExtensions.Now.AddHours(20);
        BuildingInfo.AdvRevenueX2End = CoreExtensions.Now.AddMinutes(-1);
        Run("wait 10");
        // The bought x2 still runs for 20 h while the ad's x2 has ended, so the next 10 s pay
        // $360, twice 180 and not four times.
        Assert.Equal(new FastBigNumber(50540), S.Balance);
    }

    [Fact]
    public void J6_TheBossAtABaseLevelIsPassedWithEnoughTapsAndTooFewLeaveTheLevel()
    {
        Rich();
        Run("call BuildingUpgradeView.OnBuy");
        B(0).Level = 24;
        // Buying level 25 from 24 brings the boss of a base level after 1.5 s. Then 31 s without
        // taps lose the fight.
        Run("call BuildingUpgradeView.OnBuy", "wait 1.5");
        Assert.True(G.Boss.Active);
        var shown = S.Balance;
        Run("wait 31");
        Shows("MessageBoxBoss/title: The mafia won", Run("screen"));
        Run("call MessageBoxBoss.Close 2", "wait 2");
        Assert.False(G.Boss.Active);
        Assert.Equal(24, B(0).Level);
        Assert.True(S.Balance > shown); // the level's price, set aside for the fight, is back

        S.TapLevel = 100;
        // Tap level 100 makes one tap enough to win.
        Run("call BuildingUpgradeView.OnBuy", "wait 1.5", "tap", "wait 3");
        Assert.False(G.Boss.Active);
        Assert.Equal(25, B(0).Level);
        Assert.True(S.SaveData.BossPassed);
        Assert.Equal(1f, B(0).CollectionTime); // 3 s halved at the new base level, floored
    }

    [Fact]
    public void J7_AFireStopsABuildingsRevenueAndTheFiremanPutsItOutForCrystals()
    {
        Rich();
        Run("call BuildingUpgradeView.OnBuy", "call BuildingUpgradeView.SetUpgradesCountMultiplier 1", "call BuildingUpgradeView.OnBuy",
            "call BuildingUpgradeView.OnBuy", "call BuildingView.OnNextBuildingPressed", "wait 1", "call BuildingUpgradeView.OnBuy",
            "call BuildingView.OnNextBuildingPressed", "wait 1", "call BuildingUpgradeView.OnBuy", "wait 300");
        // Waits in 10 s steps, at most 20 times, for the fire to start.
        for (int i = 0; i < 20 && !B(0).FiremanIsActive; i++) Run("wait 10");
        Assert.True(B(0).FiremanIsActive); // the only building above level 15
        Assert.Equal(0, G.CurrentBuildingIndex);
        Shows("Fireman/price: 9", Run("wait 1", "screen"));
        var balance = S.Balance;
        Run("tap", "wait 5", "call BuildingUpgradeView.Collect");
        // Taps and collection earn nothing while the building burns.
        Assert.Equal(balance, S.Balance);

        Run("call Fireman.CallFireman");
        Assert.False(B(0).FiremanIsActive);
        // The fireman's 9 crystals come off the 25 a new city holds, leaving 16.
        Assert.Equal(16u, S.Crystals);
        Assert.True(Find<Fireman>() == null);
        Run("tap");
        Assert.True(S.Balance > balance);
    }

    [Fact]
    public void J8_OfflineIncomeIsPaidOnTheNextStartAndAnAdDoublesIt()
    {
        Rich(100000);
        Run("call BuildingUpgradeView.OnBuy", "call PanelManager.ShowPanel \"[P] Upgrades\"", "wait 1");
        G.PlayerUpgradesView.GetUpgradeItem(Type.AutoCollect).OnBuy();
        Away(5);
        var balance = new FastBigNumber(45000);
        // $45000 is what is left after the building and autocollect, plus less than $1000
        // collected before quitting.
        Assert.True(S.Balance < balance + 1000);
        _city.Start();
        // 6000 collections of $60, at half rate after four hours away.
        Shows("PassiveRevenuePopup/rect/text: While you were away: $180.0", Run("screen"));
        var paid = S.Balance - balance;
        // Five hours is 6000 collections of $60, which is $360000, halved to $180000. The range
        // allows the collections made before quitting.
        Assert.InRange(FastBigNumber.ToInt32(paid), 180000, 181200);
        Run("call PassiveRevenuePopup.ShowX2Dialog", "call MessageBoxInvestor.Close 1", "wait 1");
        // The ad pays the same offline amount again.
        Assert.InRange(FastBigNumber.ToInt32(S.Balance - balance - paid), 180000, 180400);
        Assert.False(PassiveRevenuePopup.Visible);

        // Twelve hours away pay for the ten that are collected: 12000 collections of $60 at half rate.
        Away(12);
        balance = S.Balance;
        _city.Start();
        // Ten hours is 12000 collections × $60 = $720000, halved to $360000.
        Assert.InRange(FastBigNumber.ToInt32(S.Balance - balance), 360000, 361200);
    }

    [Fact]
    public void J9_AbilitiesUnlockForCrystalsDoTheirEffectEndAndCoolDown()
    {
        Run("call BuildingUpgradeView.OnBuy", "call FastMoneyAbility.OnPointerClick", "call BuyTutor.OnAbilityAnswer true");
        // The unlock costs 10 crystals, 25 down to 15. The use pays a 600 s chest at $20/s,
        // $12000, on $5000.
        Assert.Equal(15u, S.Crystals);
        Run("call FastMoneyAbility.OnPointerClick", "wait 2");
        Assert.Equal(new FastBigNumber(17000), S.Balance); // a chest of 600 s at $20/s
        Assert.Equal(SuperAbility.State.Restoring, G.SuperAbilities[0].AbilityState);

        // Too few crystals for the Hand of Midas: the prompt to get the missing ones.
        Shows("missingText: You need 5 more crystals.", Run("call HandOfMidasAbility.OnPointerClick", "call BuyTutor.OnAbilityAnswer true", "screen"));
        // Ability 4 stays at level 0, and the prompt is declined.
        Assert.Equal(0, S.SuperAbilityLevel[4]);
        Run("call BuyTutor.OnMissingAnswer false");

        S.Crystals = 100;
        foreach (var a in new[] { "TurboBuildingAbility", "AutoClickAbility", "BundleChanceAbility", "HandOfMidasAbility" })
            Run("call " + a + ".OnPointerClick", "call BuyTutor.OnAbilityAnswer true", "call " + a + ".OnPointerClick");
        // The four unlocks cost 60 crystals together.
        Assert.Equal(40u, S.Crystals);
        Assert.Equal(2, BuildingInfo.TurboMultiplier);
        Assert.Equal(2, Game.BundleChanceMultiplier);
        // The effects: Turbo ×2, bundle chance ×2, and Midas raises the tap revenue from $1 to $5.
        Assert.Equal(new FastBigNumber(5), S.RevenuePerClick);
        Run("wait 5");
        Assert.InRange(S.SaveData.Statistics.TapCount, 15, 25); // 5 taps a second by themselves

        Run("wait 30");
        // After 30 s every effect has ended.
        Assert.All(G.SuperAbilities, a => Assert.Equal(SuperAbility.State.Restoring, a.AbilityState));
        Assert.Equal(1, BuildingInfo.TurboMultiplier);
        Assert.Equal(1, Game.BundleChanceMultiplier);
        Assert.Equal(new FastBigNumber(1), S.RevenuePerClick);
        var midas = G.SuperAbilities[4];
        // Midas is ready 30 s of effect plus 2400 s of cooldown after its last use.
        Assert.Equal(S.SuperAbilityLastUsage[4].AddSeconds(30 + 2400), midas.ReadyAt);
    }

    [Fact]
    public void J10_LabRowsRaiseAnAbilityLevelForCrystals()
    {
        Run("call FastMoneyAbility.OnPointerClick", "call BuyTutor.OnAbilityAnswer true", "call PanelManager.ShowPanel \"[P] Lab\"", "wait 1");
        Run("call \"TechCardManager/template(Clone)/[B] Buy\".OnPointerClick");
        Assert.Equal(1, S.SuperAbilityLevel[0]); // 20 crystals for level 2, 15 left: the button is off
        Shows("missingText: You need 5 more crystals.", Run("call TechCardManager/template(Clone)/labBuyButton(Clone).OnClick", "screen"));

        S.Crystals = 60; // the rows show it with the next change of money (a tap)
        // Row #5 is the sixth. The two buys take ability 0 to level 2 and ability 4 to level 1,
        // spending 40 of 60 crystals.
        Run("tap", "wait 1", "call TechCardManager/template(Clone).OnBuy", "call TechCardManager/template(Clone)#5.OnBuy");
        Assert.Equal(2, S.SuperAbilityLevel[0]);
        Assert.Equal(1, S.SuperAbilityLevel[4]);
        Assert.Equal(20u, S.Crystals);
        Shows("template(Clone)/level: Lvl 3", Run("wait 1", "screen"));
    }

    [Fact]
    public void BossLostWhenBuyingSeveralLevelsStillBuysTheLevelsBelowIt()
    {
        Rich();
        Run("call BuildingUpgradeView.OnBuy");
        B(0).Level = 20;
        // From level 20, x5 aims at 25 where the boss stands, and after 32.5 s the fight is lost.
        Run("call BuildingUpgradeView.SetUpgradesCountMultiplier 2", "call BuildingUpgradeView.OnBuy", "wait 32.5");
        Shows("message: You did not collect enough money", Run("screen"));
        Run("call MessageBoxBoss.Close 1", "wait 1");
        Assert.Equal(24, B(0).Level); // 21 to 24, below the boss, are bought; the fight goes on
        Assert.True(G.Boss.Active);
        Run("call Boss.Close", "wait 2");
        Assert.False(G.Boss.Active);
        Assert.Equal(24, B(0).Level);
    }

    [Fact]
    public void EarlyCollectCostsCrystalsAndTooFewOpenTheMissingPrompt()
    {
        Run("call BuildingUpgradeView.OnBuy", "call BuildingUpgradeView.Collect", "call EarlyCollectView.Collect");
        // An early collect costs 1 crystal, 25 down to 24, and pays the $60 at once.
        Assert.Equal(24u, S.Crystals);
        Assert.Equal(new FastBigNumber(5060), S.Balance);
        S.Crystals = 0;
        // With no crystals, the prompt asks for 1 and nothing is paid.
        Shows("missingText: You need 1 more crystals.", Run("call BuildingUpgradeView.Collect", "call EarlyCollectView.Collect", "screen"));
        Assert.Equal(new FastBigNumber(5060), S.Balance);
    }

    [Fact]
    public void AbilityPressedInItsCooldownDoesNothingUntilItsTimerIsReset()
    {
        Run("call BuildingUpgradeView.OnBuy", "call FastMoneyAbility.OnPointerClick", "call BuyTutor.OnAbilityAnswer true",
            "call FastMoneyAbility.OnPointerClick", "wait 2", "call FastMoneyAbility.OnPointerClick", "wait 2");
        // The second press inside the cooldown adds nothing, so the balance stays $17000.
        Assert.Equal(new FastBigNumber(17000), S.Balance);
        // A reset time of 1 makes the ability Ready within 0.5 s. The next use pays another
        // $12000, giving $29000.
        S.SaveData.SuperAbilityResetTime[0] = 1;
        Run("wait 0.5");
        Assert.Equal(SuperAbility.State.Ready, G.SuperAbilities[0].AbilityState);
        Run("call FastMoneyAbility.OnPointerClick", "wait 2");
        Assert.Equal(new FastBigNumber(29000), S.Balance);

        // Timers reset while the turbo runs: its use ends with it ready.
        S.Crystals = 100;
        // Timers are reset from the shop while the turbo runs. After its 31 s the turbo ends Ready
        // instead of cooling down.
        Run("call TurboBuildingAbility.OnPointerClick", "call BuyTutor.OnAbilityAnswer true", "call TurboBuildingAbility.OnPointerClick",
            "call PanelManager.ShowPanel \"[P] Shop\"", "wait 1", "call ResetTimers.Buy", "wait 31");
        Assert.Equal(SuperAbility.State.Ready, G.SuperAbilities[1].AbilityState);
    }

    [Fact]
    public void LessThanAnHourAwayPaysAtTheFullRateWithoutTheAdOffer()
    {
        Rich(100000);
        Run("call BuildingUpgradeView.OnBuy", "call PanelManager.ShowPanel \"[P] Upgrades\"", "wait 1");
        G.PlayerUpgradesView.GetUpgradeItem(Type.AutoCollect).OnBuy();
        // Half an hour is 1800 s, or 600 collections of $60, paid at the full rate.
        Away(0.5);
        _city.Start();
        Shows("While you were away: $36.0", Run("screen")); // 600 collections of $60
        Assert.Contains("[Cannot] ShowX2Dialog", _city.Run(true, "call PassiveRevenuePopup.ShowX2Dialog")); // no x2 button
        Assert.DoesNotContain("While you were away", Run("wait 10", "screen")); // slid out with the popup
    }

    [Fact]
    public void LabBuyButtonBuysAtThePriceCardsDiscount()
    {
        Run("call FastMoneyAbility.OnPointerClick", "call BuyTutor.OnAbilityAnswer true");
        S.SaveData.AvailableTechCards["tech12"] = 1; // abilities 20% cheaper
        TechCardManager.RefrashBonuses();
        S.Crystals = 17;
        // The level-2 price of 20 at 20% off is 16, so 17 crystals leave 1.
        Shows("costLabel: 16", Run("call PanelManager.ShowPanel \"[P] Lab\"", "wait 1", "screen"));
        Run("call TechCardManager/template(Clone)/labBuyButton(Clone).OnClick");
        Assert.Equal(2, S.SuperAbilityLevel[0]);
        Assert.Equal(1u, S.Crystals);
    }
}
