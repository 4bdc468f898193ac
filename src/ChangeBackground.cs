/*
 * Switches the background Image between two sprites loaded from Resources, depending on
 * ConcilRating.IsFriend. Before the new sprite loads, the old one is released and unused assets
 * are unloaded. Instance finds the component in the scene the first time it is read.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeBackground : MonoBehaviour
{
    private Image _image;

    private static ChangeBackground _instance;
    public static ChangeBackground Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ChangeBackground>();
            }
            return _instance;
        }
        private set
        {
            _instance = value;
        }
    }

    public Image Image
    {
        get
        {
            if (_image == null)
            {
                _image = GetComponent<Image>();
            }
            return _image;
        }
        set
        {
            _image = value;
        }
    }

    public void SetBackground()
    {
        SetTo(ConcilRating.IsFriend ? "bg_premium" : "bg_original");
    }

    private void SetTo(string fname)
    {
        var current = Image.sprite;
        // Returns early when the wanted sprite is already shown, so no reload happens.
        if (current.name == fname)
            return;

        // Both references are cleared before UnloadUnusedAssets so the old sprite counts as unused
        // and can be freed before the replacement loads.
        Image.sprite = null;
        current = null;
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        Image.sprite = Resources.Load<Sprite>(fname);
    }

}
