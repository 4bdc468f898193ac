/*
 * Checks the shop flows on a running City: tech cards bought in the lab and from the card shop,
 * the crystal shop's timed goods, a crystal pack whose payment fails on the server, server offers
 * paid in crystals or with money, and offerwall credits. Each test makes its own City, sets the
 * crystal balance in Game.Storage and drives the panels with script lines. Results are read from
 * the storage, the card levels, the screen dump and the server's records of purchases and offer
 * buys. Card looks a tech card up by ID and throws unless exactly one card matches.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>J11 tech cards, J12 crystal shop, J13 server offers, J14 offerwall.</summary>
public class ShopTests
{
    static TechCard Card(string id) => TechCardManager.TechCards.Single(c => c.ID == id);

    [Fact]
    public void TechCardsLevelInTheLabShowInThePreviewAndComeFromTheShopChest()
    {
        using var city = new City();
        Game.Storage.Crystals = 1000;
        // One building level yields $20/s before any card is bought.
        Assert.Contains("rps: $20/s", city.Run("call BuildingUpgradeView.OnBuy", "call PanelManager.ShowPanel \"[P] Lab\"", "wait 1", "screen"));
        city.Run("call TechCardManager.Buy tech4", "wait 1");
        Assert.Equal(1, Card("tech4").Level);
        // The buy redraws the lab through its OnEnable, which leaves it listening to card purchases once.
        var cardBought = (Delegate)typeof(EventManager).GetField("CardBought", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        Assert.Single(cardBought.GetInvocationList(), d => d.Target is TechCardManager);
        // tech4 at level 1 gives the first building a 1.5 revenue bonus, so $20/s becomes $30/s.
        Assert.Equal(1.5f, Game.Instance.BuildingInfos[0].TechCardRevenueBonus, 3);
        Assert.Contains("rps: $30/s", city.Run("screen"));

        Assert.Contains("CardPreview/title: Courier Bikes", city.Run("call tech4.OnClicked", "wait 1", "screen"));
        city.Run("call CardPreview.Close", "wait 1");
        Assert.Null(UnityEngine.Object.FindObjectOfType<CardPreview>());

        city.Run("call PanelManager.ShowPanel \"[P] Shop\"", "wait 1");
        var card = Card(Game.Storage.SaveData.ShopCard1);
        int level = card.Level;
        // Buying the shop's first card raises its level and opens the chest that shows it. From
        // 1000 crystals, a gold card leaves 500 and any other card leaves 900.
        var screen = city.Run("call CardsShop.BuyCard 0", "wait 2", "screen");
        Assert.Equal(level + 1, card.Level);
        Assert.Equal(card.IsGold ? 500u : 900u, Game.Storage.Crystals);
        Assert.Contains("ChestController/cardItem/title: " + I2.Loc.LocalizationManager.GetTermTranslation("Techcards/" + card.ID), screen);
        // Two taps on the chest close it.
        city.Run("call ChestController.OnTap", "wait 1", "call ChestController.OnTap", "wait 2");
        Assert.False(ChestController.Instance.gameObject.activeSelf);

        // The upgrade popup shown again within its 3 seconds stays up 3 seconds from the second show.
        TechUpgradePopup.Instance.Show(new[] { Card("tech4") });
        city.Run("wait 2");
        TechUpgradePopup.Instance.Show(new[] { card });
        Assert.Contains("TechUpgradePopup/template(Clone)/lvl: Lvl " + card.Level, city.Run("wait 2", "screen"));
        // The extra 1.5 s makes 3.5 s since the second show, past its 3 seconds, so the popup is
        // hidden.
        city.Run("wait 1.5");
        Assert.False(TechUpgradePopup.Instance.gameObject.activeSelf);
    }

    [Fact]
    public void CardShopRenewsItsOffersWhenTheirTimeEndsAndChargesNothingForACardAtItsLimit()
    {
        using var city = new City();
        Game.Storage.Crystals = 1000;
        city.Run("call PanelManager.ShowPanel \"[P] Shop\"", "wait 1");
        var data = Game.Storage.SaveData;
        // The shop's three offers hold three different cards.
        Assert.Equal(3, new[] { data.ShopCard1, data.ShopCard2, data.ShopCard3 }.Distinct().Count());
        // Ending the offer a second ago makes the shop renew it on the next update, with a new end
        // roughly a day away.
        data.ShopCardsOfferEnd = CoreExtensions.Now.AddSeconds(-1);
        city.Run("wait 1.1");
        Assert.True(data.ShopCardsOfferEnd > CoreExtensions.Now.AddHours(23));

        var card = Card(data.ShopCard1);
        // A card at its limit can't be raised: the buy takes no crystals and shows the secretary's
        // message box instead.
        card.Level = card.JsonLimit;
        city.Run("call CardsShop.BuyCard 0", "wait 1");
        Assert.Equal(card.JsonLimit, card.Level);
        Assert.Equal(1000u, Game.Storage.Crystals);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<MessageBoxView>(), v => v.name == "MessageBoxSecretary");

        // A limit of 0, as the remote cards may give one, is no cap.
        var limit = card.JsonLimit;
        card.JsonLimit = 0;
        // The finally block puts the card's limit back even if the run throws.
        try { city.Run("call CardsShop.BuyCard 0", "wait 1"); }
        finally { card.JsonLimit = limit; }
        Assert.Equal(limit + 1, card.Level);
        Assert.Equal(card.IsGold ? 500u : 900u, Game.Storage.Crystals);
    }

    [Fact]
    public void CrystalShopGoldRainDoubleRevenueResetTimersAndAnUnpaidCrystalPack()
    {
        using var city = new City();
        city.Run("call PanelManager.ShowPanel \"[P] Shop\"", "wait 1");
        // 25 crystals are too few: the buy buttons are off.
        var balance0 = Game.Storage.Balance;
        var said = city.Run(true, "call GoldRain.Buy", "call CardsShop.BuyCard 0", "wait 3");
        Assert.Contains("[Cannot] Buy on GoldRain", said);
        Assert.Contains("[Cannot] BuyCard on CardsShop", said);
        Assert.True(Game.Storage.Balance == balance0 && Game.Storage.Crystals == 25 && Card(Game.Storage.SaveData.ShopCard1).Level == 0);
        Game.Storage.Crystals = 1000;
        // This buys a building level and a lab card, then fires the first super ability and waits
        // until it is restoring.
        city.Run("call BuildingUpgradeView.OnBuy", "call PanelManager.ShowPanel \"[P] Lab\"", "wait 1",
            "call \"TechCardManager/template(Clone)\".OnBuy", "call PanelManager.CloseAll", "wait 1", "call FastMoneyAbility.OnPointerClick", "wait 35");
        Assert.Equal(SuperAbility.State.Restoring, Game.Instance.SuperAbilities[0].AbilityState);
        city.Run("call PanelManager.ShowPanel \"[P] Shop\"", "wait 1");
        var crystals = Game.Storage.Crystals;
        var balance = Game.Storage.Balance;
        // Gold rain pays a full day of the first building's revenue, which is computed here before
        // the buy.
        var rain = Game.Instance.BuildingInfos[0].GetRevenueForTime(CoreExtensions.Now, 24 * 60 * 60);

        city.Run("call GoldRain.Buy", "wait 3");
        Assert.True(Game.Storage.Balance == balance + rain);
        var screen = city.Run("call DoubleRevenue.Buy", "wait 1", "screen");
        Assert.True(BuildingInfo.Revenue24HoursX2);
        // Doubled revenue lasts 24 hours, so one second into it the timer shows 23:59:5x, and rps
        // shows the doubled rate.
        Assert.Contains("DoubleRevenue/activatedText: 23:59:5", screen);
        Assert.Contains("rps: $40/s", screen);
        city.Run("call ResetTimers.Buy", "wait 1");
        Assert.Equal(SuperAbility.State.Ready, Game.Instance.SuperAbilities[0].AbilityState);
        // The three buys cost 330 crystals in all.
        Assert.Equal(crystals - 100 - 150 - 80, Game.Storage.Crystals);

        city.Run("call PanelManager.ShowPanel \"[P] Shop\"", "wait 1", "call Crystals1.Buy", "wait 2");
        Assert.Equal("crystals1", UnityPurchasing.Purchases.Last());
        // The store purchase of the pack is made, but the server answers with an error. No
        // crystals are added, and the server logs the purchase with status remote_error.
        Assert.Equal(crystals - 330, Game.Storage.Crystals);
        Assert.Contains(city.Server.Purchases, p => p["product_id"] == "crystals1" && p["status"] == "remote_error");
    }

    [Fact]
    public void ServerOffersPageAndOnePaidInCrystalsGivesItsGoodsWhileOnePaidWithMoneyGivesNothing()
    {
        using var city = new City();
        var screen = city.Run("call BuildingUpgradeView.OnBuy", "wait 12", "call PanelManager.ShowPanel \"[P] Offers\"", "wait 1", "screen");
        Assert.Contains("[Cannot] Buy on OffersView", city.Run(true, "call OffersView.Buy")); // 25 crystals are too few
        Game.Storage.Crystals = 100;
        screen += city.Run("call OffersView.Next", "screen", "call OffersView.Prev", "screen");
        // Each screen dump begins with the stats line. After splitting on it, pages[1] is the
        // first offer, pages[2] the next one and pages[3] the first offer again after Prev.
        var pages = screen.Split("Canvas/StatsView/capital:");
        Assert.Contains("buyText: Buy for 50", pages[1]);
        // The first offer has two tech rewards, and each raises a card by one level.
        Assert.Equal(2, pages[1].Split("rewardTech(Clone)/Amount: Lvl +1").Length - 1);
        Assert.Contains("rewardCry(Clone)/Amount: 500", pages[2]);
        Assert.Contains("buyText: Buy for 50", pages[3]);
        Assert.Matches(@"timeRemaining: \d+:\d\d:\d\d", pages[1]);

        Assert.Contains("StatsView/rps: $22/s", city.Run("call OffersView.Buy", "wait 2", "screen")); // $20/s x1.1 of tech1, at once
        Assert.Equal(50u, Game.Storage.Crystals);
        Assert.Equal(1, Card("tech1").Level);
        Assert.Equal(1, Card("tech2").Level);
        // The server records the crystal buy by its offer id and set id.
        Assert.Contains(city.Server.OfferBuys, f => f["offer_id"] == "1" && f["set_id"] == "1");

        city.Run("call PanelManager.ShowPanel \"[P] Offers\"", "wait 1", "call OffersView.Next", "call OffersView.Buy", "wait 2");
        // The second offer is paid with money. The store purchase goes through, but no crystals
        // are taken, no goods come and the server records no new offer buy.
        Assert.Equal("offer2", UnityPurchasing.Purchases.Last());
        Assert.Equal(50u, Game.Storage.Crystals);
        Assert.Single(city.Server.OfferBuys);

        // A new start lists the unpaid offer only: the bought one has left the player's list (a third, of tech1, comes after it).
        var me = city.Server.Profiles.Single(p => !p.Seeded);
        me.Offers.Add(new GameServer.Offer { id = 3, crystals = 50, payment_type = "crystals", date_end = me.Offers[0].date_end,
            sets = new() { new GameServer.OfferSet { id = 3, goods = new() { new GameServer.Good { card_id = 1, type = "card" } } } } });
        city.Restart(true);
        screen = city.Run("wait 12", "call PanelManager.ShowPanel \"[P] Offers\"", "wait 1", "screen");
        Assert.Contains("rewardCry(Clone)/Amount: 500", screen);
        Assert.DoesNotContain("rewardTech", screen);

        // Bought on the map, where there are no buildings: the crystals are taken and the card raised and saved, with no exception;
        // the city loads it from the save.
        screen = city.Run("call PanelManager.CloseAll", "call Game.GoToMap", "wait 10", "call offersButton.OnPointerClick", "wait 1",
            "call OffersView.Next", "call OffersView.Buy", "wait 2", "screen");
        Assert.Contains("PvpManager/crystalls: 0", screen);
        Assert.Contains("ChestController/cardItem/title: Investment Fund", screen);
        Assert.DoesNotContain("Exception", screen);
        city.Run("call PvpManager.GoToGame", "wait 12");
        // Back in the city, tech1 is at level 2, one level from the earlier offer and one from
        // this one.
        Assert.Equal((0u, 2), (Game.Storage.Crystals, Card("tech1").Level));
    }

    [Fact]
    public void OfferwallOpensThroughTheAdsStandInAndItsCreditsComeOnceAsCrystals()
    {
        using var city = new City();
        // Credits that come while the first-run dialog shows are granted once it is passed.
        var crystals = Game.Storage.Crystals;
        // The credits arrive before the first-run dialog is passed, so showing the offerwall at
        // that point must not pay them yet.
        IronSource.TestGivesOfferwallCredits(20);
        city.Run("call PanelManager.ShowPanel \"[P] Shop\"", "wait 1", "call OfferWallShow.ShowOfferwall", "wait 1", "call PanelManager.CloseAll");
        Assert.Equal(crystals, Game.Storage.Crystals);
        // Saving the name passes the dialog and pays the 20 credits that were held.
        city.Run("type nicknameStep0 Tester", "call TutorialManager.SaveName", "wait 2");
        Assert.Equal(crystals + 20, Game.Storage.Crystals);
        crystals = Game.Storage.Crystals;
        city.Run("call PanelManager.ShowPanel \"[P] Shop\"", "wait 1", "call OfferWallShow.ShowOfferwall", "wait 1");
        Assert.Contains("showOfferwall:DefaultOfferWall", IronSource.Calls);
        // With no credits waiting, showing the offerwall pays nothing.
        Assert.Equal(crystals, Game.Storage.Crystals);

        // The controller goes off and on again (as its scene or panel does): the credits still come once.
        var wall = UnityEngine.Object.FindObjectOfType<OfferWallController>().gameObject;
        wall.SetActive(false);
        wall.SetActive(true);
        IronSource.TestGivesOfferwallCredits(30);
        city.Run("call OfferWallShow.ShowOfferwall", "wait 1");
        // After the off-and-on cycle, 30 credits pay exactly 30, so the controller handles them
        // only once.
        Assert.Equal(crystals + 30, Game.Storage.Crystals);
    }
}
