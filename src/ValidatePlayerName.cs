/*
 * Enables a Button on the same object only while the given name passes ValidateName.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class ValidatePlayerName : MonoBehaviour
{
    private Button _button;

    private void Awake()
    {
        _button = GetComponent<Button>();
    }

    [UsedImplicitly]
    public void Validate(string text)
    {
        // The object may have no Button, and then validation has nothing to update.
        if (_button == null)
            return;
        
        _button.interactable = ValidateName(text);
    }
    
    /// <summary>
    /// A name is valid when it is not null and has at least three characters, so "Bob" passes and
    /// "Al" fails.
    /// </summary>
    public static bool ValidateName(string name)
    {
        if (string.IsNullOrEmpty(name))
            return false;

        if (name.Length < 3)
            return false;
        return true;
    }
}
