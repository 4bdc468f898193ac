/*
 * Drives the cheat panel, the log console and the bug report through a City built for each test
 * and disposed after it. Each step is a script line passed to Do or Run: call names a component
 * and method, type fills an input, wait lets frames pass, and Screen returns the visible text.
 * Results are read from the static Game.Storage, Game.Instance and City.Save, and from what the
 * City's server recorded.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BigNumber;
using UnityEngine;
using Xunit;

/// <summary>J37: the developer cheat panel, the log console and the bug report.</summary>
public class CheatsTests : IDisposable
{
    readonly City _city = new City();
    public void Dispose() => _city.Dispose();

    /// <summary>
    /// The panel is shown by its scene name and given a second of frames before anything is typed
    /// into its inputs.
    /// </summary>
    void OpenCheats() => _city.Do("call PanelManager.ShowPanel \"[P] Cheats\"", "wait 1");

    [Fact]
    public void CheatPanelSetsMoneyTapsCrystalsAndBuildingsAndDeletesTheProfile()
    {
        OpenCheats();
        // 123456 typed and then doubled by BalanceMult gives 246912, which must reach both balance
        // and capital and show on screen as $246.91K.
        _city.Do("type BalanceInput 123456", "call Cheats.SetBalance BalanceInput/Text", "call Cheats.BalanceMult 2");
        Assert.Equal(new FastBigNumber(246912), Game.Storage.Balance);
        Assert.Equal(new FastBigNumber(246912), Game.Storage.Capital);
        Assert.Contains("balance: $246.91K", _city.Screen());
        // The same set-then-multiply pattern for taps and crystals: 250 times 3 is 750, and 700
        // times 2 is 1400.
        _city.Do("type RpcInput 250", "call Cheats.RpcSet RpcInput/Text", "call Cheats.RpcMult 3",
            "type CrystalsInput 700", "call Cheats.CrystalsSet CrystalsInput/Text", "call Cheats.CrystalsMult 2");
        Assert.Equal(750u, Game.Storage.TapLevel);
        Assert.Equal(1400u, Game.Storage.Crystals);

        // BuyAll is expected to raise every building to level 150 with autocollect, bring crystals
        // to 2500 and mark the tutorial step as done.
        _city.Do("call Cheats.BuyAll");
        Assert.All(Game.Instance.BuildingInfos, b => Assert.True(b.Level == 150 && b.Autocollect));
        Assert.Equal(2500u, Game.Storage.Crystals);
        Assert.Equal((int)TutorialManager.Step.Done, City.Save.Statistics.TutorialStep);
        _city.Run(true, "call MessageBoxTutorial.Close 0", "wait 2");
        OpenCheats();
        _city.Do("call Cheats.InitFireman", "wait 1");
        Assert.Single(Game.Instance.BuildingInfos, b => b.FiremanIsActive);
        OpenCheats();
        _city.Do("call Cheats.SellBuildings");
        Assert.All(Game.Instance.BuildingInfos, b => Assert.True(b.Level == 55 && !b.Autocollect));

        // Deleting the profile must post to the server and reset taps, balance and every building
        // level to their defaults.
        _city.Do("call Cheats.DelProfile", "wait 2");
        Assert.Contains("POST /v1/profile/delete", _city.Server.Requests);
        Assert.Equal(1u, Game.Storage.TapLevel);
        Assert.Equal(Game.Storage.Defaults.InitBalance, Game.Storage.Balance);
        Assert.All(Game.Instance.BuildingInfos, b => Assert.Equal(0, b.Level));
    }

    [Fact]
    public void TypedValuesAreCappedAndBadOnesLeaveTheSaveAlone()
    {
        OpenCheats();
        // Values over the caps, 20000 taps and 5000000 crystals, are cut to 10000 and 1000000.
        _city.Do("type RpcInput 20000", "call Cheats.RpcSet RpcInput/Text", "type CrystalsInput 5000000", "call Cheats.CrystalsSet CrystalsInput/Text");
        Assert.Equal(10000u, Game.Storage.TapLevel);
        Assert.Equal(1000000u, Game.Storage.Crystals);
        // A negative, a zero and a non-number are each typed into both inputs; none of them may
        // move the capped values.
        foreach (var bad in new[] { "-5", "0", "lots" })
            _city.Do("type RpcInput " + bad, "call Cheats.RpcSet RpcInput/Text", "type CrystalsInput " + bad, "call Cheats.CrystalsSet CrystalsInput/Text");
        Assert.Equal(10000u, Game.Storage.TapLevel);
        Assert.Equal(1000000u, Game.Storage.Crystals);
        // A product past the cap stops at it.
        _city.Do("call Cheats.RpcMult 3", "call Cheats.CrystalsMult 2");
        Assert.Equal(10000u, Game.Storage.TapLevel);
        Assert.Equal(1000000u, Game.Storage.Crystals);
    }

    [Fact]
    public void TimeOffsetMovesTheGameClockFromTheNextActivationOnAndFramesStayOnIt()
    {
        OpenCheats();
        var before = CoreExtensions.Now;
        _city.Do("type OffsetInput 120", "call Cheats.SetOffset OffsetInput/Text");
        // Entering 120 minutes on its own changes neither the saved offset nor the clock.
        Assert.Equal(0, City.Save.TimeOffsetMin);
        Assert.InRange((CoreExtensions.Now - before).TotalMinutes, 0, 1);

        // Ten minutes of frames stay on the clock through the activation and the server's time it takes: the server's clock runs with the frames.
        _city.Do("wait 600", "call Game.OnApplicationPause true", "call Game.OnApplicationPause false", "wait 2");
        // Pausing and resuming is the activation that applies the offset: 600 seconds of frames
        // plus 120 minutes puts the clock about 130 minutes past the earlier sample.
        Assert.Equal(120, City.Save.TimeOffsetMin);
        Assert.InRange((CoreExtensions.Now - before).TotalMinutes, 129.5, 130.5);
        // It is added once; a negative entry is refused.
        _city.Do("type OffsetInput -30", "call Cheats.SetOffset OffsetInput/Text", "call Game.OnApplicationPause true", "call Game.OnApplicationPause false");
        // After a second activation the saved offset is still 120 and the clock has not moved, so
        // the -30 entry was refused and the offset was not added a second time.
        Assert.Equal(120, City.Save.TimeOffsetMin);
        Assert.InRange((CoreExtensions.Now - before).TotalMinutes, 129.5, 130.5);
    }

    [Fact]
    public void ConsoleCountsCollapsesClearsAndSendsTheLog()
    {
        _city.Do("call DraggableConsoleController.ClearConsole true");
        // Three identical logs and three warnings, followed by one error, should give counts of 3,
        // 3 and 1.
        for (int i = 0; i < 3; i++) { Debug.Log("same line"); Debug.LogWarning("a warning"); }
        Debug.LogError("an error");
        var screen = _city.Screen();
        Assert.Contains("LogCountText: 3", screen);
        Assert.Contains("WarningCountText: 3", screen);
        Assert.Contains("ErrorCountText: 1", screen);

        _city.Do("call DraggableConsoleController.Collapse");
        // When collapsed, the three identical lines become a single row whose badge shows 3.
        Assert.Contains("same line/ButtonLog/Badge/CollapseCount: 3", _city.Screen());
        _city.Do("call DraggableConsoleController.SendAllLogs", "wait 1");
        var sent = _city.Server.Logs.Last()["data"];
        Assert.Equal(3, Regex.Matches(sent, @"\[Log\] same line").Count);
        Assert.Contains("an error", sent);
        // Messages that arrive while collapsed go into the report too.
        Debug.Log("same line");
        Debug.Log("while collapsed");
        _city.Do("call DraggableConsoleController.SendAllLogs", "wait 1");
        sent = _city.Server.Logs.Last()["data"];
        Assert.Equal(4, Regex.Matches(sent, @"\[Log\] same line").Count);
        Assert.Contains("[Log] while collapsed", sent);

        _city.Do("call DraggableConsoleController.ClearConsole true");
        Assert.DoesNotContain("same line", _city.Screen());
        // Hidden and shown again, the console goes on listening.
        var console = UnityEngine.Object.FindObjectOfType<DraggableConsoleController>();
        // Deactivating and then reactivating the console object checks that its log listener
        // survives the toggle.
        console.gameObject.SetActive(false);
        console.gameObject.SetActive(true);
        Debug.Log("after showing again");
        Assert.Contains("after showing again/ButtonLog/LogText", _city.Screen());
    }

    [Fact]
    public void AConsoleOfManyRowsStillShowsThemOnceItCollapsesByItself()
    {
        _city.Do("call DraggableConsoleController.ClearConsole true");
        for (int i = 0; i <= 900; i++) Debug.Log("line " + i);
        Assert.Contains("line 900/ButtonLog/LogText", _city.Run("wait 1", "screen"));
    }

    [Fact]
    public void BugReportNeedsMoreThanFiveCharactersAndReachesTheServer()
    {
        // "short" has exactly five characters, so Send must refuse it: the text stays in the input
        // and the server records nothing.
        _city.Do("call PanelManager.ShowPanel \"[P] Bug Report\"", "wait 1", "type BugInput short", "call Send.OnPointerClick", "wait 1");
        Assert.Contains("BugInput/Text: short", _city.Screen());
        Assert.Empty(_city.Server.Tickets);

        _city.Do("type BugInput The shop button does nothing", "call Send.OnPointerClick", "wait 1");
        var ticket = Assert.Single(_city.Server.Tickets);
        Assert.Equal("The shop button does nothing", ticket["message"]);
        Assert.Contains("Console Log", ticket["data"]);
        Assert.Contains("PopupText: Your bug report successfully send.", _city.Screen());
    }
}
