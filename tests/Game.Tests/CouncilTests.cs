/*
 * Plays the council, the top lists, profiles, renaming and social sign-in through a City. Each
 * test gets its own data folder and server, and a player named Tester whose country is picked by
 * dropdown index, with the tutorial skipped. A test sets state on both sides: the save through
 * Save, and the server's records through _server and Me. It then drives panels with command lines
 * and reads the printed screen. OpenCouncil closes every panel before it opens the council again,
 * so each read shows the state just set.
 */
using System;
using System.Linq;
using Example;
using Facebook.Unity;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>J26-J32: the council, tops, profiles, names and social sign-in, played through the start's city scene.</summary>
public class CouncilTests : IDisposable
{
    /// <summary>
    /// A field initialiser, so each test instance builds its City before the constructor's commands
    /// run.
    /// </summary>
    private readonly City _city = new City();
    /// <summary>
    /// Read through the city on every use, because Restart(true) replaces the city's server.
    /// </summary>
    private Server _server => _city.Server;

    /// <summary>A fresh city with a signed-up player, "Tester" of Germany, past the tutorial.</summary>
    public CouncilTests()
    {
        // Dropdown index 24 gives the country the profile screen later shows as Germany.
        Run("wait 2", "type nicknameStep0 Tester", "call countryDropdown.set_value 24", "call TutorialManager.SaveName", "wait 2");
        // The cheat handler is called directly here, not through the cheat panel.
        Cheats.SkipTutorialStat();
    }

    public void Dispose() => _city.Dispose();

    private static Storage.Data Save => Game.Storage.SaveData;
    /// <summary>
    /// Matches both names because the rename test changes the player to Neo. Single throws if the
    /// server holds no such profile or more than one.
    /// </summary>
    private Profile Me => _server.Profiles.Single(p => p.Name == "Tester" || p.Name == "Neo");

    /// <summary>Runs the player's commands; returns what they printed (none may fail).</summary>
    private string Run(params string[] lines) => _city.Run(lines);

    private string Screen() => Run("screen");

    /// <summary>
    /// Closing all panels first makes the council open afresh. Each wait lets the panel settle
    /// before the screen is printed.
    /// </summary>
    private string OpenCouncil() => Run("call PanelManager.CloseAll", "wait 1", "call PanelManager.ShowPanel \"[P] Council\"", "wait 1", "screen");

    [Fact]
    public void CouncilShowsCountryPowersRulerAndCountdownAndACountryOpensItsTop()
    {
        var screen = OpenCouncil();
        Assert.Contains("ConcilRating/currentLider/name: Russia", screen);
        Assert.Matches(@"ConcilRating/timeToVoting: \dd \d+h \d+m", screen);
        // Row names are taken from the screen lines in order, so the first seven give the ranking.
        var rows = screen.Split('\n').Where(l => l.Contains("parent/listTemplate/name:")).Select(l => l.Split(": ")[1].Trim()).ToArray();
        Assert.Equal(new[] { "Russia", "United States", "China", "India", "Spain", "Brazil", "Germany" }, rows.Take(7));
        Assert.Contains("parent/listTemplate/power: 175", screen);
        // China's bar (150 of 175) keeps its length when the panel opens again on the same pooled rows.
        float Bar() => Commands.Find("ConcilRating/parent").transform.GetChild(2).Find("fill").GetComponent<RectTransform>().rect.width;
        // A bar's width scales with power against the top row's 175: China, the third pooled row
        // (child 2), gets 400 × 150 / 175 ≈ 342.86.
        Assert.Equal(400f * 150 / 175, Bar(), 2);
        OpenCouncil();
        Assert.Equal(400f * 150 / 175, Bar(), 2);

        // The first pooled row is Russia, so clicking it opens Russia's top players.
        screen = Run("call listTemplate.OnPointerClick", "wait 1", "screen");
        Assert.Contains("topPlayersInfo: Top players of Russia", screen);
        Assert.Contains("topPlayers/list/RU #0/2/name: Ivan", screen);
        Assert.Contains("topPlayers/list/RU #1/2/name: Olga", screen);
    }

    /// <summary>The vote opens with power won by a resurrection.</summary>
    private void StartVoting(uint power)
    {
        // The power goes into the save before the server opens the vote, so the next council
        // opening reads both.
        Save.Power = power;
        _server.StartVoting();
    }

    [Fact]
    public void AVoteForACountryAsksGoesToTheServerAndIsShownAndASecondIsRefused()
    {
        StartVoting(5);
        var screen = OpenCouncil();
        Assert.Contains("ConcilVoting/text: Vote for a country in the council.", screen);
        Assert.Contains("ConcilVoting/vote0/name: United States", screen);

        // VoteFor 0 is the first candidate, United States. It asks before sending, and Close 1
        // confirms.
        Assert.Contains("MessageBoxBoss/message: Give 5 power to United States?", Run("call ConcilVoting.VoteFor 0", "screen"));
        screen = Run("call MessageBoxBoss.Close 1", "wait 1", "screen");
        // The vote is kept on the server under the player's id, and in the save as the country
        // code.
        Assert.Equal("US", _server.Council.Votes[Me.Id]);
        Assert.Equal("US", Save.CouncilVoteFor);
        Assert.Contains("MessageBoxBoss/message: You gave United States 5 power.", screen);
        Assert.Contains("ConcilVoting/text: You voted for United States.", screen);

        // Reopened, the row no longer takes a vote: it shows the country's top players.
        Run("call MessageBoxBoss.Close 3");
        // After a vote, VoteFor on another row opens that country's top instead of asking, and the
        // server's vote stays US.
        OpenCouncil();
        screen = Run("call ConcilVoting.VoteFor 1", "wait 1", "screen");
        Assert.Contains("topPlayersInfo: Top players of China", screen);
        Assert.DoesNotContain("MessageBoxBoss/message", screen);
        Assert.Equal("US", _server.Council.Votes[Me.Id]);
    }

    /// <summary>The player's country rules, and the last vote gave the player law power (as a progress upload brings it).</summary>
    private void RuleWithLawPower(uint power)
    {
        // DE is the player's own country. Law power is set on the server profile and in the save's
        // previous-vote power, which the law screen reads.
        _server.Council.Ruler = "DE";
        Me.VoteLawPower = (int) power;
        Save.CouncilPrevPower = power;
    }

    [Fact]
    public void TheLawScreenFillsAVoteIsSentAndShownAndTheCurrentLawActs()
    {
        RuleWithLawPower(5);
        var screen = OpenCouncil();
        Assert.Contains("ConcilLaw/lawText: Fast collection", screen);
        Assert.Contains("ConcilLaw/hardVersionFriend: -25% Collection time of all buildings", screen);
        // Before the vote the slider reads 40/25. The player's hard vote of 5 power later makes it
        // 40/30.
        Assert.Contains("ConcilLaw/sliderText: 40/25", screen);
        Assert.Contains("ConcilLaw/votingInfo: Vote for the next law.", screen);
        Assert.Contains("ConcilLaw/curTitle: Prosperity", screen);
        Assert.Contains("ConcilLaw/curBonus: +10% Revenue of all buildings", screen);
        Assert.Contains("groupHistory/list/template(Clone)/name: Recharge", screen);
        Assert.Contains("groupHistory/list/template(Clone)/name: Fire safety", screen);

        Assert.Contains("MessageBoxBoss/message: Vote for the hard version of the law?", Run("call ConcilLaw.VoteForHardVersion", "screen"));
        screen = Run("call MessageBoxBoss.Close 1", "wait 1", "screen");
        // LawMode 1 on the server pairs with the save's greedy mode, which is the hard version.
        Assert.Equal(1, Me.LawMode);
        Assert.Equal(ServerResponseConcilLaw.Mode.greedy, Save.LastVoteLawMode);
        Assert.Contains("ConcilLaw/votingInfo: You have already voted for this law.", screen);
        Assert.Contains("ConcilLaw/sliderText: 40/30", screen);

        // The law in force: revenue of all buildings +10% for the ruling country's players.
        Assert.Equal(LawBonusType.RevenueAll, Save.CurrentLaw.BonusType);
        var building = Game.Instance.BuildingInfos[0];
        // Revenue is read with the law, then again with CurrentLaw cleared. The ratio of 1.1 is
        // Prosperity's +10%.
        var withLaw = building.GetRevenuePerSecond(100);
        Save.CurrentLaw = null;
        Assert.Equal(1.1f, withLaw.DivideAprox(building.GetRevenuePerSecond(100)), 3);
    }

    /// <summary>
    /// The sum of all tech card levels; a rise of one means one card was given.
    /// </summary>
    private static int CardLevels => TechCardManager.TechCards.Sum(c => c.Level);

    [Fact]
    public void TheStartsVoteEndsWithAWaitAndShowsItsWinnerTheLawsBonusAndTheNewRulerWithACardForItsVoter()
    {
        // Set before Restart(true) so the new server starts with an open vote that ends after 60
        // s. City.Dispose clears it again.
        Environment.SetEnvironmentVariable("GAME_SERVER_ARGS", "--voting --end-voting-after 60");
        _city.Restart(true);
        // Power won by a resurrection, as its upload brings it; the law in force is the greedy fast collection.
        Save.Power = 5;
        Me.Power = 5;
        (_server.Council.Current.Bonus, _server.Council.Current.Mode) = ((int) LawBonusType.CollectionTimeAll, 1);
        OpenCouncil();
        // The vote for United States is confirmed and its reply closed. Then 60 s of frames let
        // the vote end.
        Run("call ConcilVoting.VoteFor 0", "call MessageBoxBoss.Close 1", "wait 1", "call MessageBoxBoss.Close 3", "wait 60");

        var screen = OpenCouncil();
        Assert.Contains("ConcilWin/item/name: United States", screen);
        Assert.Contains("ConcilWin/item/power: 180", screen);
        Assert.Contains("ConcilWin/bonus: Collection time of all buildings -25%", screen);
        Assert.Contains("MessageBoxNewRuller/message: United States now rules the council!", screen);
        Assert.Contains("MessageBoxNewRuller/item/name: United States", screen);

        // The count gave the voter law power, which the upload before the box brought: the law's vote is open.
        Assert.Contains("ConcilLaw/votingInfo: Vote for the next law.", screen);

        var levels = CardLevels;
        // Closing the new ruler's box gives the voter one card level and opens the chest.
        Run("call MessageBoxNewRuller.Close 1", "wait 1");
        Assert.Equal(levels + 1, CardLevels);
        Assert.True(ChestController.Instance.isActiveAndEnabled);
        Run("call ConcilLaw.VoteForLightVersion", "call MessageBoxBoss.Close 1", "wait 1");
        // The light version records LawMode 0.
        Assert.Equal(0, Me.LawMode);
    }

    [Fact]
    public void TheTopListOpensAPlayersProfileTheOwnProfileShowsItsSummaryAndAttackGoesToTheMap()
    {
        var screen = OpenCouncil();
        Assert.Contains("ConcilTopView/list/template(Clone)/nick: Chen", screen);
        Assert.Contains("ConcilTopView/list/template(Clone)/nick: Tester", screen);

        // Tapping the first pooled row of the top list opens Chen's profile.
        screen = Run("call \"ConcilTopView/list/template(Clone)\".OnTap", "wait 1", "screen");
        Assert.Contains("[P] Profile Other/ProfileOther/nick: Chen", screen);
        Assert.Contains("ProfileOther/country: China", screen);
        Assert.Contains("ProfileOther/powerTransferred: Power: 150", screen);
        Assert.Contains("ProfileOther/lvl: Level: 4", screen);

        screen = Run("call PanelManager.ShowPanel \"[P] Profile\"", "wait 1", "screen");
        Assert.Contains("[P] Profile/ProfileView/nick: Tester", screen);
        Assert.Contains("ProfileView/id: #" + Me.Hash, screen);
        Assert.Contains("ProfileView/country: Germany", screen);

        // After a first resurrection and with the attack's price in crystals, the attack leads to the map.
        Save.Statistics.GameRestartCount = 1;
        // The attack needs a first resurrection (GameRestartCount 1) and enough crystals for its
        // price.
        Game.Storage.Crystals = 50;
        OpenCouncil();
        Run("wait 10", "call \"ConcilTopView/list/template(Clone)\".OnTap", "wait 1", "call ProfileOther.Attack", "wait 2");
        Assert.Equal("Chen", PvpManager.OtherProfile.name);
        Assert.Equal("Map", SceneManager.GetActiveScene().name);

        // Offline on a first run, no summary comes: the own profile shows the name alone.
        _city.Dispose();
        using var offline = new City("api.game-server.example=http://127.0.0.1:9;api.mathhost.example=http://127.0.0.1:9");
        offline.Do("type nicknameStep0 Tester", "call TutorialManager.SaveName", "wait 2");
        string log = "";
        // Collects any exception logged while the profile opens; the test expects none.
        Application.LogCallback hook = (c, s, t) => log += t == LogType.Exception ? c : "";
        Application.logMessageReceived += hook;
        screen = offline.Run("call PanelManager.ShowPanel \"[P] Profile\"", "wait 1", "screen");
        Application.logMessageReceived -= hook;
        Assert.Contains("[P] Profile/ProfileView/nick: Tester", screen);
        Assert.Equal("", log);
    }

    /// <summary>
    /// A refused edit leaves the save's name and crystals as they were, which the refusal test
    /// checks after each call.
    /// </summary>
    private string EditName(string name) =>
        Run("call PanelManager.ShowPanel \"[P] Profile\"", "wait 1", "call ProfileView.ShowEditNick", "wait 1", "type input " + name, "call apply.OnPointerClick", "wait 1", "screen");

    [Fact]
    public void ANewNameCostsItsCrystalsAndIsKept()
    {
        Game.Storage.Crystals = 250;
        EditName("Neo");
        // 250 crystals less 100 for the rename leaves 150.
        Assert.Equal(150u, Game.Storage.Crystals);
        Assert.Equal("Neo", Save.PlayerName);
        Assert.Contains("[P] Profile/ProfileView/nick: Neo", Run("call PanelManager.ShowPanel \"[P] Profile\"", "wait 1", "screen"));
        // The pause sends the new name to the server, where Me then finds it as Neo.
        Run("call Game.OnApplicationPause True", "wait 1");
        Assert.Equal("Neo", Me.Name);
    }

    /// <summary>
    /// Read under the server's Lock, which guards its request list. Only profile summary requests
    /// are counted.
    /// </summary>
    private int SummaryRequests { get { lock (_server.Lock) return _server.Requests.Count(r => r.EndsWith("profile/summary")); } }

    [Fact]
    public void SocialSignInReportsTheAccountFriendsComeBackEmptyLogoutClearsItAndSharingRecordsTheLink()
    {
        Run("call PanelManager.ShowPanel \"[P] Profile\"", "wait 1");
        var before = SummaryRequests;
        Run("call ProfileView.GetFacebookFriends", "wait 3");
        // The Facebook sign-in records the account on the server, stores its token, gets an empty
        // friend list and asks for between 1 and 3 summaries.
        Assert.Equal(("fb", "local-1"), (Me.SocialNetwork, Me.SocialId));
        Assert.Equal("local-token-local-1", Game.Storage.ServerData.SocialToken);
        Assert.Empty(ServerApi.SelfProfileSummary.data.friends);
        Assert.InRange(SummaryRequests - before, 1, 3);

        Run("call SocialLink.LogOutAll", "wait 1");
        // Logging out clears the server's network, and both sign-in buttons come back.
        Assert.Null(Me.SocialNetwork);
        Assert.True(SocialLink._fbButton && SocialLink._vkButton);

        Run("call LoginController.LoginToVK", "wait 1");
        Assert.Equal(("vk", "1"), (Me.SocialNetwork, Me.SocialId));
        // The forced web authorisation signs in the same way.
        Run("call SocialLink.LogOutAll", "wait 1", "call LoginController.LoginVKOauth", "wait 1");
        Assert.Equal(("vk", "1"), (Me.SocialNetwork, Me.SocialId));

        // After a resurrection, once its chest is gone, the share is offered.
        _city.Cheat("SetBalance 30000000000000");
        OpenCouncil();
        Run("call resurrectionButton.OnPointerClick", "call powerButton.OnPointerClick", "wait 12");
        // Four taps, 3 s apart, open the resurrection's chest; the share is offered only after
        // that.
        for (int i = 0; i < 4; i++) Run("call ChestController.OnTap", "wait 3");
        var power = ConcilRessurection.LastPower;
        Assert.Contains("MessageBoxSecretary/message: I play for Germany and have " + power + " power!", Run("call MessageBoxTutorial.Close 1", "wait 3", "screen"));
        Run("call MessageBoxSecretary.Close 1", "call MainCharacterAnimationController.OnShareClosed 2");
        // With OnShareClosed 2, both networks share: a Facebook link call, and the VK share URL
        // with the link escaped.
        Assert.Equal("ShareLink:http://sharegame.example/" + power + "/DE", FB.Calls.Last());
        Assert.Equal("https://vk.com/share.php?url=http%3A%2F%2Fsharegame.example%2F" + power + "%2FDE", Application.OpenedUrls.Last());
    }

    [Fact]
    public void ACountryVoteIsRefusedWithoutPowerAndToAPlayerWhoseCountryIsACandidate()
    {
        // With 0 power the vote text asks for power, and a row opens its top instead of asking.
        StartVoting(0);
        Assert.Contains("ConcilVoting/text: You need power to vote.", OpenCouncil());
        Assert.Contains("topPlayersInfo: Top players of United States", Run("call ConcilVoting.VoteFor 0", "wait 1", "screen"));

        // With power, but with the player's country US among the candidates, a vote on China also
        // just opens its top. The server records no vote.
        Save.Power = 5;
        Save.CountryCode = "US";
        OpenCouncil();
        var screen = Run("call ConcilVoting.VoteFor 1", "wait 1", "screen");
        Assert.Contains("topPlayersInfo: Top players of China", screen);
        Assert.DoesNotContain("MessageBoxBoss/message", screen);
        Assert.Empty(_server.Council.Votes);
    }

    [Fact]
    public void TheNewRulersCardsGoToItsCountryWithLawPowerAndToItsVotersOnly()
    {
        OpenCouncil();
        // The ruler comes from the council info that the panel loaded on opening.
        var ruler = ConcilRating.ConcilInfo.ruler;
        // A council the save has not seen is announced once the law power the server gives the player is uploaded for.
        int Announce()
        {
            var levels = CardLevels;
            // A save council id one past prev_id looks unseen, so each opening announces the ruler
            // again.
            Save.CouncilPrevId = ConcilRating.ConcilInfo.prev_id + 1;
            OpenCouncil();
            Run("wait 1", "call MessageBoxNewRuller.Close 1", "wait 1");
            return CardLevels - levels;
        }

        // Ruler's country with law power gives 2 levels, and without it 0. In another country, a
        // vote for the ruler in that council gives 1, and a vote for US gives 0.
        Save.CountryCode = ruler.iso;
        Me.VoteLawPower = 5;
        Assert.Equal(2, Announce());
        Me.VoteLawPower = 0;
        Assert.Equal(0, Announce());
        Save.CountryCode = "DE";
        (Save.CouncilId, Save.CouncilVoteFor) = (ConcilRating.ConcilInfo.prev_id, ruler.iso);
        Assert.Equal(1, Announce());
        Save.CouncilVoteFor = "US";
        Assert.Equal(0, Announce());
    }

    [Fact]
    public void TheCurrentLawActsOnItsKindWithItsSidesFactorUntilItsEnd()
    {
        // A greedy collection-time law held by the server, dated today.
        _server.Council.Current = new Law { Id = 9, Bonus = (int) LawBonusType.CollectionTimeAll, Mode = 1, Power = 50, Date = DateTime.UtcNow.Date };
        var building = Game.Instance.BuildingInfos[0];
        var revenue = building.GetRevenuePerSecond(100);
        Save.CurrentLaw = null;
        // The base collection time is read with the save's law cleared.
        var time = building.CollectionTime;

        OpenCouncil();
        // While Russia rules, the player's side gets ×1.1. Once Germany rules it gets ×0.75, which
        // is the -25%, and revenue stays the same.
        Assert.Equal(1.1f, building.CollectionTime / time, 3);
        RuleWithLawPower(0);
        OpenCouncil();
        Assert.Equal(0.75f, building.CollectionTime / time, 3);
        Assert.Equal(revenue, building.GetRevenuePerSecond(100));

        // An end time in the past stops the law at once, with no reopening.
        Save.CurrentLaw.EndTime = DateTime.UtcNow.AddMinutes(-1);
        Assert.Equal(time, building.CollectionTime);
    }

    [Fact]
    public void ALawVoteNeedsTheRulersSideAndLawPowerAndIsTakenOnce()
    {
        Assert.DoesNotContain("ConcilLaw/lawText", OpenCouncil());
        // Run(true, …) lets a refusal through, so the [Cannot] text can be checked; with no ruling
        // side there is no law screen.
        Assert.Contains("[Cannot] VoteForLightVersion", _city.Run(true, "call ConcilLaw.VoteForLightVersion"));

        RuleWithLawPower(0);
        Assert.Contains("ConcilLaw/votingInfo: You need power to vote.", OpenCouncil());
        Assert.Contains("[Cannot] VoteForLightVersion", _city.Run(true, "call ConcilLaw.VoteForLightVersion"));

        // With a previous power of 5 the light vote goes through. A second vote, hard this time,
        // is then refused.
        Save.CouncilPrevPower = 5;
        OpenCouncil();
        Run("call ConcilLaw.VoteForLightVersion", "call MessageBoxBoss.Close 1", "wait 1");
        Assert.Equal(0, Me.LawMode);
        Assert.Contains("[Cannot] VoteForHardVersion", _city.Run(true, "call ConcilLaw.VoteForHardVersion"));
    }

    [Fact]
    public void NameAndGenderEditsAreRefusedWhenShortUnchangedOrUnaffordable()
    {
        Game.Storage.Crystals = 250;
        // "Ne" is too short and "Tester" is unchanged, so both are refused and nothing is spent.
        EditName("Ne");
        EditName("Tester");
        Assert.Equal(("Tester", 250u), (Save.PlayerName, Game.Storage.Crystals));

        var gender = new[] { "call PanelManager.ShowPanel \"[P] Edit Gender\"", "wait 1", "call apply.OnPointerClick" };
        // Applying the gender panel unchanged keeps Man and 250 crystals; choosing woman costs
        // 100.
        Run(gender);
        Assert.Equal((Storage.Data.PlayerGenderAndRace.Man, 250u), (Save.PlayerType, Game.Storage.Crystals));
        Run(gender[0], gender[1], "call woman.OnPointerClick", gender[2]);
        Assert.Equal((Storage.Data.PlayerGenderAndRace.Woman, 150u), (Save.PlayerType, Game.Storage.Crystals));

        // 50 crystals cannot pay the 100 a rename costs.
        Game.Storage.Crystals = 50;
        EditName("Neo");
        Assert.Equal(("Tester", 50u), (Save.PlayerName, Game.Storage.Crystals));
    }

    [Fact]
    public void QueuedToastsShowOneAfterAnother()
    {
        ((System.Collections.Generic.Queue<string>) typeof(ConcilPopupQueue).GetField("_queue", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear();
        // The queue is static and is emptied by reflection first.
        ConcilPopupQueue.Add("First");
        ConcilPopupQueue.Add("Second");
        Assert.Contains("Game/LawVotingPopup/text: First", Run("wait 1", "screen"));
        // Each toast stays about 10 s: the second shows 11 s later, and none after another 11.
        Assert.Contains("Game/LawVotingPopup/text: Second", Run("wait 11", "screen"));
        Assert.DoesNotContain("LawVotingPopup", Run("wait 11", "screen"));
    }

    [Fact]
    public void AttackFromAProfileIsRefusedBeforeAFirstResurrectionWithoutCrystalsOrWhileVoting()
    {
        // Each attempt must leave the scene on Main with the attack button off. The attempts are:
        // before any resurrection, then with 5 crystals, then with 50 while a vote is open.
        OpenCouncil();
        Run("wait 10");
        void Attack()
        {
            Run("call \"ConcilTopView/list/template(Clone)\".OnTap", "wait 1", "call ProfileOther.Attack", "wait 2");
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            Assert.False(Commands.Find("ProfileOther/attackButton").GetComponent<UnityEngine.UI.Button>().interactable);
        }
        Game.Storage.Crystals = 50;
        Attack();
        Save.Statistics.GameRestartCount = 1;
        Game.Storage.Crystals = 5;
        Attack();
        Game.Storage.Crystals = 50;
        _server.StartVoting();
        OpenCouncil();
        Attack();
    }
}
