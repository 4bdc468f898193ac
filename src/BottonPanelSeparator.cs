using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Header row between the parts of a bottom panel list, titled after the list below it.
/// </summary>
public class BottonPanelSeparator : MonoBehaviour
{
    [SerializeField] private Text _title;

    public void SetPlayerUpgrades()
    {
        _title.text = LocalizationManager.GetTermTranslationOrNot("Separator/PlayerUpgrades");
    }

    public void SetAbilities()
    {
        _title.text = LocalizationManager.GetTermTranslationOrNot("Separator/Abilities");
    }
}
