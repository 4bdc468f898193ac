/*
 * Shows a reusable modal box: Init localizes the title, message and up to three button labels,
 * hides each button whose label is null or empty, and stores a callback. Close hides the object
 * and passes the clicked button's index to that callback. When no button is shown the box closes
 * itself with index 0 after a delay, and a positive freeze timeout makes it ignore clicks for a
 * while after it appears.
 */
using System;
using System.Collections;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class MessageBoxView : MonoBehaviour
{
    [SerializeField] private Text _message;
    [SerializeField] private Text _title;
    [SerializeField] protected Text _b1Text;
    [SerializeField] protected Text _b2Text;
    [SerializeField] protected Text _b3Text;
    [SerializeField] protected GameObject _b1;
    [SerializeField] protected GameObject _b2;
    [SerializeField] protected GameObject _b3;
    [SerializeField] private float _autoHideTimeout = 3f;
    [SerializeField] private float _freezeTimeout;
    private Action<int> _onClose;

    /// <summary>
    /// Looks the key up as an I2 term; when no translation exists the key itself is returned, so
    /// plain text can be passed in place of a term.
    /// </summary>
    private string GetLoc(string key)
    {
        string result;
        if (LocalizationManager.TryGetTermTranslation(key, out result))
        {
            return result;
        }
        return key;
    }

    public virtual void Init(string title, string message, string button1, string button2, string button3, Action<int> onClose)
    {
        // The same box is shown again and again, so timers left over from an earlier showing are
        // cancelled first; otherwise an old auto-hide could close this new message.
        StopAllCoroutines();
        gameObject.SetActive(true);
        _onClose = onClose;
        if (_title != null)
        {
            _title.text = GetLoc(title);
        }
        if (_message != null)
        {
            _message.text = GetLoc(message);
        }
        if (_b1 != null)
        {
            if (string.IsNullOrEmpty(button1))
            {
                _b1.SetActive(false);
            }
            else
            {
                _b1.SetActive(true);
                _b1Text.text = GetLoc(button1);
            }
        }
        if (_b2 != null)
        {
            if (string.IsNullOrEmpty(button2))
            {
                _b2.SetActive(false);
            }
            else
            {
                _b2.SetActive(true);
                _b2Text.text = GetLoc(button2);
            }
        }
        if (_b3 != null)
        {
            if (string.IsNullOrEmpty(button3))
            {
                _b3.SetActive(false);
            }
            else
            {
                _b3.SetActive(true);
                _b3Text.text = GetLoc(button3);
            }
        }
        // With no buttons there is nothing to click, so the box closes itself; with the default
        // 3-second timeout it calls Close(0) after 3 s.
        if (string.IsNullOrEmpty(button1) && string.IsNullOrEmpty(button2) && string.IsNullOrEmpty(button3))
        {
            StartCoroutine(AutoHide());
        }
        if (_freezeTimeout > 0f)
        {
            StartCoroutine(Freeze());
        }
    }

    private IEnumerator Freeze()
    {
        // Clicks are blocked through a CanvasGroup on the first child, which is added if it is
        // missing, so the view needs at least one child.
        GameObject firstChild = transform.GetChild(0).gameObject;
        CanvasGroup canvasGroup = firstChild.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = firstChild.AddComponent<CanvasGroup>();
        }
        canvasGroup.blocksRaycasts = false;
        yield return new WaitForSeconds(_freezeTimeout);
        canvasGroup.blocksRaycasts = true;
        yield break;
    }

    private IEnumerator AutoHide()
    {
        yield return new WaitForSeconds(_autoHideTimeout);
        Close(0);
        yield break;
    }

    [UsedImplicitly]
    public void Close(int buttonIdx = 0)
    {
        // The object is deactivated before the callback runs, so a callback that reopens the box
        // with Init leaves it visible.
        gameObject.SetActive(false);
        if (_onClose != null)
        {
            _onClose(buttonIdx);
        }
    }
}
