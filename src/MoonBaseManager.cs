using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs the moon base scene: shows the base from ServerApi.MoonInfo (its level, and the building
/// work while an upgrade runs) and leaves for the city or the map. JustCreated is set by the city
/// when it has just founded the base, so the base is shown being built.
/// </summary>
public class MoonBaseManager : MonoBehaviour
{
    public static MoonBaseManager Instance { get; private set; }

    public static bool JustCreated { get; set; }

    public OffersView OffersView { get; private set; }

    private void Awake()
    {
        Instance = this;
        OffersView = GetComponentInChildren<OffersView>(true);
        FindObjectOfType<SoundManager>().Init();
    }

    private IEnumerator Start()
    {
        // MoonBaseAnimationController takes its instance in Awake.
        yield return null;
        var moonBase = ServerApi.MoonInfo.@base;
        var animation = MoonBaseAnimationController.Instance;
        animation.SetState(moonBase.level, !JustCreated);
        bool upgrading = !string.IsNullOrEmpty(moonBase.upgrading_until) &&
                         moonBase.UpgradingUntil > CoreExtensions.UnbiasedNowServer;
        animation.SetUpgrade(upgrading ? moonBase.level : -1, !JustCreated);
        JustCreated = false;
    }

    [UsedImplicitly]
    public void GoToGame()
    {
        SceneManager.LoadScene(1);
    }

    [UsedImplicitly]
    public void GoToMap()
    {
        SceneManager.LoadScene((int) Da.Scenes.Map);
    }
}
