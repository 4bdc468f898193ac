using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One building icon of the selector: a tap shows that building. It marks the building on screen
/// and a building that needs the player (revenue to collect or a fire).
/// </summary>
public class BuildingSelectorViewItem : MonoBehaviour
{
    [SerializeField] private Image _icon;
    [SerializeField] private GameObject _selected;
    [SerializeField] private GameObject _attention;

    public int Index { get; private set; }

    public void Init(int buildingIndex)
    {
        Index = buildingIndex;
        _icon.sprite = Game.Instance.BuildingInfos[buildingIndex].UpgradeImage;
    }

    private void OnEnable()
    {
        EventManager.LogicTick += UpdateMarks;
    }

    private void OnDisable()
    {
        EventManager.LogicTick -= UpdateMarks;
    }

    private void UpdateMarks()
    {
        _selected.SetActive(Game.Instance.CurrentBuildingIndex == Index);
        _attention.SetActive(Game.Instance.BuildingInfos[Index].NeedAttention);
    }

    [UsedImplicitly]
    public void OnClick()
    {
        if (Game.Instance.BuildingView.Animating)
            return;

        Game.Instance.CurrentBuildingIndex = Index;
    }
}
