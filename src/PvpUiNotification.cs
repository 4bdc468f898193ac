/*
 * Shows one PvP battle as a panel that slides up, stays 10 seconds and slides away. When it
 * leaves, it grants the battle's reward unless the battle is taken or already rewarded. Showing a
 * battle records its id as shown in saved data, and finishing hands control back to
 * PvpUiNotificationManager.
 */
using System;
using DG.Tweening;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class PvpUiNotification : PvpUiNotificationBase
{
    [SerializeField]
    private PvpUiBattleItem _battleItem;
    
    private void Awake()
    {
        _transform = GetComponent<RectTransform>();
        // Raycasts are blocked only while the panel rests in view, so taps during the slides are
        // ignored.
        _canvasGroup = gameObject.AddComponent<CanvasGroup>();
    }

    public override void Show(ServerResponsePvpInfoRaw.Battle battle)
    {
        _battle = battle;
        Visible = true;
        _canvasGroup.blocksRaycasts = false;
        
        _battleItem.Init(battle);

        // The id is saved only the first time, so showing a listed battle again neither saves nor
        // recounts logs.
        if (!Game.Storage.SaveData.LastShownBattleIds.Contains((uint)battle.id))
        {
            Game.Storage.SaveData.LastShownBattleIds.Add((uint)battle.id);
            Game.Storage.Save(false);
            PvpManager.Instance.UpdateLogsCount();
        }
        
        _sequence = DOTween.Sequence();
        _sequence.Append(_transform.DOMoveAnchoredY(0f, 0.5f));
        _sequence.AppendCallback(() => _canvasGroup.blocksRaycasts = true);
        _sequence.AppendInterval( 10f );
        _sequence.AppendCallback(() => _canvasGroup.blocksRaycasts = false);
        _sequence.Append(_transform.DOMoveAnchoredY(-_transform.sizeDelta.y, 0.5f));
        _sequence.OnComplete(ShowNext);
    }

    private void ShowNext()
    {
        Collect();
        Visible = false;
        _canvasGroup.blocksRaycasts = false;
        PvpUiNotificationManager.Instance.ShowNext();
    }

    [UsedImplicitly]
    public void Close( bool fromCollectButton )
    {
        // After the slide-out, ShowNext calls Collect again, where the guard on taken and
        // LastRewardedBattleIds decides.
        if (!fromCollectButton)
        {
            Collect();
        }
        
        _canvasGroup.blocksRaycasts = false;
        // Kill(false) skips the sequence's OnComplete, so ShowNext fires once, from the tween
        // below.
        _sequence.Kill( false );
        _sequence = null;
        
        _transform.DOMoveAnchoredY(-_transform.sizeDelta.y, 0.5f).OnComplete(ShowNext);
    }

    private void Collect()
    {
        if (_battle.taken == false && !Game.Storage.SaveData.LastRewardedBattleIds.ContainsKey((uint) _battle.id))
        {
            _battleItem.CollectRevenue();
        }
    }
}
