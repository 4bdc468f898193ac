using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Класс, отображающий таймер щита PvP.
/// </summary>
public class PvpShieldTimer : MonoBehaviour
{
    /// <summary>
    /// Текст таймера.
    /// </summary>
    [SerializeField]
    private Text _timer;

    /// <summary>
    /// Группа, которая прозрачна, когда экран скрыт.
    /// </summary>
    private CanvasGroup _canvasGroup;

    /// <summary>
    /// Время завершения таймера.
    /// </summary>
    private DateTime _end;

    /// <summary>
    /// Видимость таймера.
    /// </summary>
    private bool _visible;

    /// <summary>
    /// Получение компонентов.
    /// </summary>
    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Выставление таймера.
    /// </summary>
    public void Show(DateTime end)
    {
        // Show can be called before Awake has run, so the CanvasGroup is fetched here on demand.
        if (_canvasGroup == null)
        {
            Awake();
        }

        _canvasGroup.alpha = 1;
        _canvasGroup.blocksRaycasts = true;
        _visible = true;

        _end = end;

        // _end must be on the same server clock as UnbiasedNowServer, or the countdown shifts.
        var time = _end - CoreExtensions.UnbiasedNowServer;

        _timer.text = time.ToProgressTime();

        if (time.TotalSeconds <= 0)
        {
            Hide();
        }
    }

    /// <summary>
    /// Скрытие панели.
    /// </summary>
    public void Hide()
    {
        // The object stays active and is only made transparent and unclickable, so Update keeps
        // being called.
        _canvasGroup.alpha = 0;
        _canvasGroup.blocksRaycasts = false;
        _visible = false;
    }

    /// <summary>
    /// Обновление виджетов.
    /// </summary>
    private void Update()
    {
        if (!_visible)
        {
            return;
        }

        var time = _end - CoreExtensions.UnbiasedNowServer;

        if (time.TotalSeconds < 0)
        {
            Hide();
        }

        // Still runs on the frame that hides the timer.
        _timer.text = time.ToProgressTime();
    }
}
