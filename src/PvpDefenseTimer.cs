/*
 * Shows a countdown to an end time measured against CoreExtensions.UnbiasedNowServer, toggling the
 * attached CanvasGroup's alpha and raycast blocking. Show draws the text at once; Update refreshes
 * it each frame while visible and hides the timer once the end passes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PvpDefenseTimer : MonoBehaviour
{
    [SerializeField]
    private Text _timer;

    private CanvasGroup _canvasGroup;

    private DateTime _end;

    private bool _visible;

    private void Awake()
    {
        // Show and Hide use this CanvasGroup, so they need Awake to have run first.
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    public void Show(DateTime end)
    {
        _canvasGroup.alpha = 1;
        _canvasGroup.blocksRaycasts = true;

        _visible = true;

        _end = end;

        TimeSpan timeLeft = _end - CoreExtensions.UnbiasedNowServer;
        _timer.text = timeLeft.ToProgressTime();
    }

    public void Hide()
    {
        _canvasGroup.alpha = 0;
        _canvasGroup.blocksRaycasts = false;

        _visible = false;
    }

    private void Update()
    {
        if (!_visible)
            return;

        TimeSpan timeLeft = _end - CoreExtensions.UnbiasedNowServer;

        // Hide stops later updates, but this frame still writes the negative remainder.
        if (timeLeft.TotalSeconds < 0)
            Hide();

        _timer.text = timeLeft.ToProgressTime();
    }
}
