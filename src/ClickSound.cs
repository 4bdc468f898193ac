/*
 * Plays one of three click sounds whenever the Button or Toggle on the same object is used, chosen
 * by the serialized sound setting.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class ClickSound : MonoBehaviour
{
    public enum ButtonSound
    {
        GenericClick,
        Collect,
        BuyUpgrade
    }

    [SerializeField]
    private ButtonSound _sound;

    [UsedImplicitly]
    private void Awake()
    {
        var button = GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(OnClick);
            return;
        }

        // The Toggle is only looked up when there is no Button, so an object with both reacts to
        // the Button alone. Value changes in either direction play the sound.
        var toggle = GetComponent<Toggle>();
        if (toggle != null)
        {
            toggle.onValueChanged.AddListener(arg0 => OnClick());
            return;
        }

        Logger.Warn("[UI] No button or toggle found on gameobject");
    }

    private void OnClick()
    {
        switch (_sound)
        {
            case ButtonSound.GenericClick:
                SoundManager.PlayClick();
                break;
            case ButtonSound.Collect:
                SoundManager.PlayCollectClick();
                break;
            case ButtonSound.BuyUpgrade:
                SoundManager.PlayBuyClick();
                break;
            // Only reached for values outside the three defined sounds.
            default:
                throw new System.ArgumentOutOfRangeException();
        }
    }
}
