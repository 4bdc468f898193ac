/*
 * Exercises ServerApi calls against a Server started on a local port. The client is pointed at
 * that port through the GAME_HOSTS variable, and each request runs as EngineLoop is stepped. The
 * constructor sets up a fresh process state, a unique data directory, the storage and a
 * TutorialManager instance before any call is made. Dispose stops the server and clears the host
 * mapping. Each callback's result is read through Wait, which steps the loop until the callback
 * has set a value.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>ServerApi against the stand-in server, with the frame loop running the requests.</summary>
public class ServerApiTests : IDisposable
{
    private readonly Server _server = new Server();

    public ServerApiTests()
    {
        NewProcess.Start();
        // A fresh temp directory for each test keeps one test's saved data out of the next test.
        var dir = Path.Combine(Path.GetTempPath(), "serverapi-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        var port = _server.Start();
        // This maps the API host name to the local server's port, so ServerApi's requests reach
        // this Server.
        Environment.SetEnvironmentVariable("GAME_HOSTS", "api.game-server.example=http://127.0.0.1:" + port);
        EngineLoop.Reset();
        // Sign-up replies read TutorialManager.Instance; an inactive one is enough (its Awake needs the scene).
        var tutorial = new GameObject("Tutorial");
        tutorial.SetActive(false);
        // The Instance setter is not public, so the test sets it by reflection.
        typeof(TutorialManager).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { tutorial.AddComponent<TutorialManager>() });
        StorageHolder.Init();
        Game.Storage.SetInitState();
        new PlayerInfo().Reset();
    }

    public void Dispose()
    {
        _server.Stop();
        Environment.SetEnvironmentVariable("GAME_HOSTS", null);
    }

    private static T Wait<T>(Func<T> value) where T : class
    {
        // Wait steps the frame loop up to 200 times until value returns non-null. It then returns
        // that last read, which is null if the callback never came.
        for (int i = 0; i < 200 && value() == null; i++)
            EngineLoop.Step();
        return value();
    }

    private bool SignUp()
    {
        bool? signedUp = null;
        ServerApi.SignUp("Tester", "DE", b => signedUp = b);
        // A bool can't meet Wait's class constraint, so it is boxed once set and left null until
        // then. The is true check fails for a refused sign-up and for a timeout alike.
        return Wait(() => signedUp.HasValue ? (object) signedUp : null) is true;
    }

    [Fact]
    public void SignUpStoresTheTokensAndProgressComesBackOnRestore()
    {
        Assert.True(SignUp());
        var profile = _server.Profiles.Single(p => p.Name == "Tester");
        Assert.Equal("DE", profile.Country);
        Assert.Equal(profile.DeviceToken, ServerConnection.DeviceToken);
        Assert.Equal(profile.ProfileToken, ServerConnection.ProfileToken);

        var save = Game.Storage.SaveData;
        save.PlayerName = "Tester & Co";
        save.Power = 7;
        save.Statistics.GameRestartCount = 2;
        bool? uploaded = null;
        ServerApi.Progress(false, b => uploaded = b);
        Assert.True(Wait(() => uploaded.HasValue ? (object) uploaded : null) is true);
        // The server's Level follows the save's restart count.
        Assert.Equal(7, profile.Power);
        Assert.Equal(2, profile.Level);

        Storage.Data restored = null;
        ServerApi.Restore(false, (b, data) => restored = data);
        Assert.NotNull(Wait(() => restored));
        Assert.Equal("Tester & Co", restored.PlayerName);
        Assert.Equal(7u, restored.Power);
        Assert.Equal(2, restored.Statistics.GameRestartCount);
    }

    [Fact]
    public void AFailedRequestStillCallsBack()
    {
        Assert.True(SignUp());
        // A progress reply without its power entry is a failure to the caller.
        var port = _server.Port;
        // The server is stopped so that a bare HttpListener can take its port and answer one
        // request with success and empty data.
        _server.Stop();
        using (var http = new HttpListener())
        {
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            // BeginGetContext is called once, so the listener answers only the progress request.
            // The later calls run after the using block has disposed the listener, with nothing
            // left on the port.
            http.BeginGetContext(r =>
            {
                var c = http.EndGetContext(r);
                var body = System.Text.Encoding.UTF8.GetBytes("{\"success\":true,\"data\":{}}");
                c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
            }, null);
            bool? uploaded = null;
            ServerApi.Progress(false, b => uploaded = b);
            Assert.True(Wait(() => uploaded.HasValue ? (object) uploaded : null) is false);
        }
        // DailyTop is cleared so that Wait below notices when the failed TopDailyRevenue sets it.
        DailyReport.DailyTop = null;
        var calls = 0;
        ServerResponsePvpInfoRaw info = new ServerResponsePvpInfoRaw();
        ServerApi.PvpGetInfo(raw => { info = raw; calls++; });
        bool? restoredOk = null;
        ServerApi.Restore(false, (b, data) => { restoredOk = b || data != null; calls++; });
        ServerResponsePvpTapRaw tap = null;
        ServerApi.PvpTap(1, 5, true, r => { tap = r; calls++; });
        ServerApi.TopDailyRevenue();
        Wait(() => DailyReport.DailyTop);

        // Each of the three callbacks runs once despite the connection errors. TopDailyRevenue
        // takes no callback and reports its failure through DailyTop instead.
        Assert.Equal(3, calls);
        Assert.Null(info);
        Assert.False(restoredOk);
        Assert.NotNull(tap.errors);
        Assert.False(DailyReport.DailyTop.success);
    }
}
