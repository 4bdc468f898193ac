/*
 * Shows the flag for the current language and refreshes it after Click toggles the language.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ChangeUiLanguage : MonoBehaviour
{
    [SerializeField] private Image _image;
    private void OnEnable()
    {
        var code = LocalizationManager.CurrentLanguageCode;
        // Lngs and LngsFlags are matched by index, so their order must stay aligned.
        var idx = Game.Lngs.FindIndex(s => s == code);
        Sprite flag = Resources.Load<Sprite>("FlagsISO/" + Game.LngsFlags[idx]);
        _image.sprite = flag;
    }
    public void Click()
    {
        Game.ToogleLanguageStatic();
        OnEnable();
    }
}
