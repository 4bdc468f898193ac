/*
 * Boots a fresh City and checks what the splash left behind: the balance files downloaded to disk,
 * the remote parameter override switched on, build index 1 active with ten buildings loaded, and
 * no Splash object left alive.
 */
using System.IO;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>J1: the start's own scenes, from the splash to the city.</summary>
public class BootTests
{
    [Fact]
    public void SplashDownloadsTheBalanceParametersAndLoadsTheCity()
    {
        using var city = new City();
        Assert.True(File.Exists(Path.Combine(city.Dir, "math.zip")));
        Assert.True(File.Exists(Path.Combine(city.Dir, "params.json")));
        Assert.True(File.Exists(Path.Combine(city.Dir, "building_1.txt")));
        Assert.True(RemoteParametersOverride.Active);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(Game.Instance);
        Assert.Equal(10, Game.Instance.BuildingInfos.Length);
        Assert.Null(UnityEngine.Object.FindObjectOfType<Splash>());
    }
}
