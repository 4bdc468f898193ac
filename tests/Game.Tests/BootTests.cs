using System;
using System.IO;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>J1: the start's own scenes, from the splash to the city.</summary>
public class BootTests
{
    [Fact]
    public void SplashDownloadsTheBalanceParametersAndLoadsTheCity()
    {
        NewProcess.Start();
        var dir = Path.Combine(Path.GetTempPath(), "boot-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        Environment.SetEnvironmentVariable("GAME_HOSTS", null);
        var server = Host.Setup();
        try
        {
            EngineLoop.Reset();
            Scenes.Register();
            SceneManager.LoadScene(0);
            Assert.Equal("Splash", SceneManager.GetActiveScene().name);

            Assert.True(new Commands(TextWriter.Null).Boot());

            Assert.True(File.Exists(Path.Combine(dir, "math.zip")));
            Assert.True(File.Exists(Path.Combine(dir, "params.json")));
            Assert.True(File.Exists(Path.Combine(dir, "building_1.txt")));
            Assert.True(RemoteParametersOverride.Active);
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            Assert.NotNull(Game.Instance);
            Assert.Equal(10, Game.Instance.BuildingInfos.Length);
            Assert.Null(UnityEngine.Object.FindObjectOfType<Splash>());
        }
        finally
        {
            EngineLoop.Reset();
            // The downloaded parameters stay active for the process; other tests start without them.
            typeof(RemoteParametersOverride).GetProperty("Active").GetSetMethod(true).Invoke(null, new object[] { false });
            server.Stop();
            Environment.SetEnvironmentVariable("GAME_HOSTS", null);
        }
    }
}
