using UnityEngine;

/// <summary>
/// The row of building icons: the owned buildings and the next one to buy. IconsCount is the
/// number of buildings the player can switch between, so the building index wraps at it.
/// </summary>
public class BuildingSelector : MonoBehaviour
{
    public static int IconsCount { get; private set; }

    private void Start()
    {
        EventManager.BuildingUpgraded += OnBuildingUpgraded;
        DoWork();
    }

    private void OnDestroy()
    {
        EventManager.BuildingUpgraded -= OnBuildingUpgraded;
    }

    private void OnBuildingUpgraded(BuildingInfo buildingInfo, bool upgradedNow)
    {
        DoWork();
    }

    /// <summary>
    /// Counts the buildings up to the last owned one and the one after it, and shows their icons.
    /// </summary>
    public void DoWork()
    {
        var buildingInfos = Game.Instance.BuildingInfos;
        int count = 1;
        for (int i = 0; i < buildingInfos.Length; i++)
        {
            if (buildingInfos[i].Level > 0)
                count = i + 2;
        }
        IconsCount = Mathf.Min(count, buildingInfos.Length);
        var items = GetComponentsInChildren<BuildingSelectorViewItem>(true);
        for (int i = 0; i < items.Length; i++)
        {
            items[i].gameObject.SetActive(items[i].Index < IconsCount);
        }
    }
}
