using System;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Immersive mode fades the HUD out so only the city shows; the immersive button toggles it.
/// </summary>
public class ImmersiveView : MonoBehaviour
{
    [SerializeField] private CanvasGroup[] _hud;

    private bool _immersive;

    /// <summary>
    /// Raised when a switch of the mode is done.
    /// </summary>
    public event Action SwitchFinished;

    /// <summary>
    /// With no arguments it leaves immersive mode. instant switches at once; otherwise the HUD fades
    /// over duration seconds.
    /// </summary>
    public void SetImmersiveMode(bool immersive = false, bool instant = false, int duration = 1)
    {
        _immersive = immersive;
        float alpha = immersive ? 0f : 1f;
        for (int i = 0; i < _hud.Length; i++)
        {
            var group = _hud[i];
            group.DOKill();
            group.blocksRaycasts = !immersive;
            if (instant)
                group.alpha = alpha;
            else
                group.DOFade(alpha, duration);
        }
        DOTween.Sequence().AppendInterval(instant ? 0f : duration).AppendCallback(() =>
        {
            if (SwitchFinished != null)
                SwitchFinished();
        });
    }

    [UsedImplicitly]
    public void Toogle()
    {
        SetImmersiveMode(!_immersive);
    }
}
