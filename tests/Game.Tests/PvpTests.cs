using System;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>J34 the PvP map, J35 the tournament, J36 the moon base: through the start's scenes and the game's handlers.</summary>
public class PvpTests : IDisposable
{
    readonly City _city = new City();
    Server _server => _city.Server;

    /// <summary>A player signed up on the first-run dialog after one restart, past the tutorial, with 100 crystals, in the city (the
    /// HUD's PvP button shows with the city's first poll, 10 s after it starts).</summary>
    public PvpTests()
    {
        _city.SignUp();
        var s = Game.Storage.SaveData;
        s.Statistics.GameRestartCount = 1;
        s.Statistics.TutorialPvpMap = true;
        Game.Storage.Crystals = 100;
    }

    public void Dispose() => _city.Dispose();

    Profile Me => _server.Profiles.First(p => !p.Seeded);

    void Run(params string[] lines) => _city.Do(lines);

    void Taps(int n) => Run(Enumerable.Repeat("call PvpClicker.Tap", n).ToArray());

    string Screen() => _city.Screen();

    /// <summary>An attack on the player that its attacker has finished (tapAttack taps), to defend until 15 minutes on.</summary>
    Battle Incoming(int tapAttack)
    {
        var b = new Battle { Id = _server.Battles.Count + 1, Attacker = _server.Profiles[0], Defender = Me, TapAttack = tapAttack, AttackerDone = true,
            Power = 3, Crystals = 10, DefendUntil = _server.Clock().AddMinutes(15) };
        _server.Battles.Add(b);
        return b;
    }

    [Fact]
    public void J34_AttackARivalTapsTakesTheRewardAndLeaves()
    {
        Run("wait 5", "call Game.GoToMap", "wait 5");
        // A pinch two pixels wider each frame zooms the map a little at a time; a map smaller than its view rests centred.
        var zoom = UnityEngine.Object.FindObjectOfType<PinchZoom>();
        zoom.Scroll.viewport.sizeDelta = new Vector2(600, 600);
        Input.touches = new[] { new Touch { position = new Vector2(400, 500), deltaPosition = new Vector2(-1, 0) },
            new Touch { position = new Vector2(600, 500), deltaPosition = new Vector2(1, 0) } };
        Run("wait 0.1");
        Input.touches = null;
        Assert.InRange(zoom.transform.localScale.x, 1.01f, 1.1f);
        Assert.Equal(Vector2.zero, zoom.Content.anchoredPosition);
        Run("call PvpManager.Attack", "wait 4", "call PvpManager.NextRival", "wait 3", "call PvpManager.PrevRival", "wait 3");
        Assert.Contains("tsNick: John", Screen());
        Run("call tsAttackSelectedButton.OnPointerClick", "call tsAttackSelectedButton.OnPointerClick", "wait 5");
        Assert.Equal(90u, Game.Storage.Crystals);
        Taps(12);
        Run("wait 15", "call PvpMessageBox.Close 3", "wait 2");
        Assert.Contains("PvpResults/battleItem/blockWin/winAmount: +5", Screen());
        Run("call PvpResults.Close true", "wait 2");
        var battle = _server.Battles.Single();
        Assert.Equal(("attacker", 12, true), (battle.Result, battle.TapAttack, battle.TakenByAttacker));
        Assert.Equal(5u, Game.Storage.SaveData.Power);
        Run("call PvpManager.GoToGame", "wait 2");
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData("restart", "MessageBoxInvestor/message: Resurrect once")]
    [InlineData("voting", "PvpMessageBox/message: There are no battles on voting day")]
    [InlineData("ban", "MessageBoxBoss/message: Battles are closed")]
    [InlineData("slots", "PvpManager/attackCooldown: 00:14:")] // all slots taken: no attack button, its cooldown instead
    public void AttackIsRefusedWithoutRestartDuringVotingWhenBannedOrWithNoFreeSlot(string why, string shown)
    {
        if (why == "restart") Game.Storage.SaveData.Statistics.GameRestartCount = 0;
        if (why == "voting") _server.StartVoting();
        if (why == "ban") Me.Status = "ban_pvp";
        for (int i = 0; why == "slots" && i < 3; i++)
            _server.Battles.Add(new Battle { Id = i + 1, Attacker = Me, Defender = _server.Profiles[i], DefendUntil = _server.Clock().AddMinutes(15) });
        var said = _city.Run(true, "wait 5", "call Game.GoToMap", "wait 5", "call PvpManager.Attack", "wait 3");
        Assert.Equal(why == "slots", said.Contains("[Cannot] Attack on PvpManager"));
        Assert.Contains(shown, Screen());
        Assert.Equal(PvpManager.State.Idle, PvpManager.Instance.PvpState);
        Assert.Equal(100u, Game.Storage.Crystals);
    }

    [Fact]
    public void DefenseRunsAsABattleAndALostOneCostsItsPowerOnce()
    {
        Game.Storage.SaveData.Power = 20;
        Incoming(6);
        // The city's first poll (10 s after it starts) shows the attack; the HUD's PvP button goes to the map.
        Run("wait 5");
        Assert.Contains("PvpUiNotificationSimple/text: You are under attack!", Screen());
        Run("call pvpButton.OnPointerClick", "wait 5");
        // The popup announces the running attack and takes nothing for it.
        Assert.Contains("PvpUiNotification/battleItem/name: Alex", Screen());
        Run("wait 12");
        Assert.Empty(Game.Storage.SaveData.LastRewardedBattleIds);
        Run("call PvpManager.Defense", "wait 2");
        Assert.Contains("PvpClicker/curText: 0/6", Screen());
        // No tap at all: the battle still ends with its result.
        Run("wait 15", "call PvpResults.Close true", "wait 2");
        Assert.Equal("attacker", _server.Battles[0].Result);
        Assert.Equal(17u, Game.Storage.SaveData.Power);
        Assert.Equal(100u, Game.Storage.Crystals);
    }

    [Fact]
    public void AWonDefenseIsCollectedFromTheLogAndALostOneOffersRevenge()
    {
        var won = Incoming(2);
        won.Result = "defender";
        var lost = Incoming(9);
        lost.Result = "attacker";
        Game.Storage.SaveData.Statistics.TutorialPvpMap = false;
        Run("wait 5", "call Game.GoToMap", "wait 5", "call Canvas.ShowPanel \"[P] Battles\"", "wait 1", "call PvpUiAttacksAndDefeatsView.SwitchTab false");
        Run("call contentDefeats/battleRow.CollectRevenue", "wait 1");
        Assert.Equal(110u, Game.Storage.Crystals);
        Assert.True(won.TakenByDefender);
        Run("call contentDefeats/battleRow.OnTap", "wait 2");
        Assert.Contains("ProfileOther/nick: Alex", Screen());
        Run("call \"[P] Profile Other\".Hide", "wait 1");
        Run("call contentDefeats/battleRow#2.Revange", "wait 5");
        Assert.Equal(PvpManager.State.Visit, PvpManager.Instance.PvpState);
        Assert.Contains("tsNick: Alex", Screen());
    }

    [Fact]
    public void AWonDefenseCollectedByItsPopupAndItsLogRowIsPaidOnceAndAFlipToDefeatCostsItsPowerOnce()
    {
        Game.Storage.SaveData.Power = 20;
        Me.Power = 20;
        var won = Incoming(2);
        won.Result = "defender";
        // The popup that the map shows collects the battle as it slides out; the log's row drawn before offers it still.
        Run("wait 5", "call Game.GoToMap", "wait 5", "call Canvas.ShowPanel \"[P] Battles\"", "wait 1", "call PvpUiAttacksAndDefeatsView.SwitchTab false");
        Run("wait 12", "call contentDefeats/battleRow.CollectRevenue", "wait 1");
        Assert.Equal(110u, Game.Storage.Crystals);
        Assert.False(City.Find<PvpUiBattleItem>("contentDefeats/battleRow").CollectButton.interactable);
        // The server turns the settled win into a defeat: its crystals and power go back once, over two polls.
        won.Result = "attacker";
        Run("wait 62");
        Assert.Equal((100u, 17u), (Game.Storage.Crystals, Game.Storage.SaveData.Power));
    }

    [Fact]
    public void ThePvpTutorialLeadsToAFreeFirstAttack()
    {
        Game.Storage.SaveData.Statistics.TutorialStep = PvpTutorialManager.BeforeAttackTutorialStep;
        Run("wait 5", "call Game.GoToMap", "wait 5");
        Assert.Contains("MessageBoxTutorial/message: Attack another player.", Screen());
        Run("call attackButton.OnPointerClick", "wait 4");
        Assert.Contains("MessageBoxTutorial/message: Choose your target.", Screen());
        Run("call tsAttackSelectedButton.OnPointerClick", "call tsAttackSelectedButton.OnPointerClick", "wait 5");
        Assert.Equal(PvpManager.State.Attacking, PvpManager.Instance.PvpState);
        Assert.Equal((100u, 11), (Game.Storage.Crystals, Game.Storage.SaveData.Statistics.TutorialStep));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)] // the rivals' request of an attack fails
    public void TheMapPollsAgainAfterARetriedConnectionError(bool rivals)
    {
        var port = _server.Port;
        Run("wait 5");
        if (rivals) Run("call Game.GoToMap", "wait 5");
        _server.Stop();
        Run(rivals ? "call PvpManager.Attack" : "call Game.GoToMap", "wait 12");
        Assert.Contains("PvpMessageBox/b1Text: Retry", Screen());
        _server.Start(port);
        Run("call PvpMessageBox.Close 1", "wait 5");
        int polls = _server.Requests.Count(r => r.EndsWith("pvp/info"));
        Run("wait 31");
        Assert.True(_server.Requests.Count(r => r.EndsWith("pvp/info")) > polls);
    }

    [Fact]
    public void J35_ADuelWithBoughtBoostsAndTheLeaguesEndChest()
    {
        Run("wait 5", "call Game.GoToMap", "wait 5", "call Canvas.ShowPanel \"[P] Boost Shop\"", "wait 1");
        Run("call item(Clone)#1.Buy", "wait 1", "call item(Clone)#2.Buy", "wait 1", "call item(Clone)#3.Buy", "wait 1");
        Assert.Equal(10u, Game.Storage.Crystals);
        Run("call item(Clone)#1.Buy", "wait 1");
        Assert.Contains("BuyTutor/missing/missingText", Screen());
        Run("call Canvas.ShowPanel \"[P] Tournament\"", "wait 1");
        Assert.Contains("rows/row(Clone)/nick: Chen", Screen());
        Run("call row(Clone)#1.Attack", "wait 7", "call bar/boost(Clone)#3.Use");
        Taps(5);
        Run("call bar/boost(Clone)#1.Use", "call bar/boost(Clone)#2.Use", "wait 16");
        var duel = _server.Battles.Single();
        Assert.True(duel.IsDuel);
        Assert.Equal(new[] { "x2", "a5", "b50" }, duel.UsedBoosts.OrderByDescending(x => x.Substring(0, 1) == "x").ThenBy(x => x));
        // The server counts the taps the game counted, the bomb's among them.
        Assert.True(duel.TapAttack > 5 * 2 + 50);
        Assert.Contains("TournamentBattleResults/youDamage: " + duel.TapAttack, Screen());
        Assert.Empty(Me.Boosts);
        Assert.Contains("TournamentBattleResults/buttonText: You win!", Screen());
        Run("call TournamentBattleResults.Close", "wait 4");
        Assert.Equal(1, Me.TournamentWins);
        var clock = _server.Clock;
        _server.Clock = () => clock().AddDays(7);
        Run("wait 31", "call PvpMessageBox.Close 3", "wait 3");
        Assert.Contains("ChestController/x2Item/value: 1", Screen());
        Assert.Equal(2, Me.League);
        Assert.Equal(new[] { "x2", "a5" }, Me.Boosts);
        Assert.Equal(2, Game.Storage.SaveData.LastLeagueLevel);
    }

    [Fact]
    public void J36_TheMoonBaseIsCreatedForItsLampsAndShownBeingBuilt()
    {
        // The moon button shows once the city has the moon's info (with the council's, after 10 s).
        Run("wait 11", "call Game.GoToMoon", "wait 1", "call MessageBoxInvestor.Close 1", "wait 5");
        Assert.Equal("Moon", SceneManager.GetActiveScene().name);
        Assert.Equal((50u, 0), (Game.Storage.Crystals, Me.Base.Level));
        var anim = MoonBaseAnimationController.Instance;
        Assert.Equal("lvl0_idle", Skeleton(anim, "_skeleton").state.GetCurrent(0).Animation.Name);
        Assert.Equal("Upgrade_lvl01_upgrade", Skeleton(anim, "_skeletonUpgrade").state.GetCurrent(0).Animation.Name);
        Run("call MoonBaseManager.GoToGame", "wait 2");
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        // Back in the city, the offers and the moon open from their buttons again.
        Run("call offersButton.OnPointerClick", "wait 1");
        Assert.Contains("[P] Offers/OffersView/tite: Special offer", Screen());
        Run("call PanelManager.CloseAll", "call Game.GoToMoon", "wait 2");
        Assert.Equal("Moon", SceneManager.GetActiveScene().name);
        // An offer bought on the moon as the save that opening it began is written: the city loads it from the save.
        Run("call offersButton.OnPointerClick", "wait 2", "call OffersView.Buy", "wait 2", "call MoonBaseManager.GoToGame", "wait 2");
        Assert.Equal((0u, 1), (Game.Storage.Crystals, TechCardManager.TechCards.Single(c => c.ID == "tech1").Level));
    }

    [Theory]
    [InlineData(0, 100u)]
    [InlineData(1, 30u)]
    public void TheMoonIsRefusedBelowItsLevelOrLamps(int restarts, uint crystals)
    {
        Game.Storage.SaveData.Statistics.GameRestartCount = restarts;
        Game.Storage.Crystals = crystals;
        Run("wait 11", "call Game.GoToMoon", "wait 1");
        Assert.Contains("MessageBoxInvestor/message: The moon base needs", Screen());
        Run("call MessageBoxInvestor.Close 3", "wait 1");
        // Short of the 50 lamps, the buy tutor tells how many are missing.
        Assert.Equal(crystals < 50, Screen().Contains("BuyTutor/missing/missingText: You need 20 more crystals."));
        Assert.Equal(("Main", crystals), (SceneManager.GetActiveScene().name, Game.Storage.Crystals));
        Assert.Null(Me.Base);
    }

    static Spine.Unity.SkeletonAnimation Skeleton(MoonBaseAnimationController c, string field) =>
        (Spine.Unity.SkeletonAnimation)typeof(MoonBaseAnimationController).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(c);
}
