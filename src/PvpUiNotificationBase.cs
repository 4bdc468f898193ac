/*
 * Shared state for battle notification views; the manager checks Visible so that it never shows a
 * second battle over the first.
 */
using DG.Tweening;
using UnityEngine;

public abstract class PvpUiNotificationBase : MonoBehaviour
{
    public bool Visible { get; protected set; }

    protected RectTransform _transform;
    protected CanvasGroup _canvasGroup;
    protected Sequence _sequence;
    protected ServerResponsePvpInfoRaw.Battle _battle;

    public abstract void Show(ServerResponsePvpInfoRaw.Battle battle);
}
