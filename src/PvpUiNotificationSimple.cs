/*
 * Shows a short text toast for a battle: it fades in over 0.5 seconds, holds for 2, fades out, and
 * then asks the manager for the next battle. It records the battle in CitySceneShownIds instead of
 * saved data, so the battle can still appear later as a full notification on Map.
 */
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class PvpUiNotificationSimple : PvpUiNotificationBase
{
    [SerializeField]
    private Text _text;
    
    private void Awake()
    {
        _transform = GetComponent<RectTransform>();
        // Unlike PvpUiNotification, this view expects a CanvasGroup to be on the object already.
        _canvasGroup = gameObject.GetComponent<CanvasGroup>();
    }

    public override void Show(ServerResponsePvpInfoRaw.Battle battle)
    {
        _battle = battle;
        Visible = true;
        _canvasGroup.blocksRaycasts = false;

        // Only an in-progress defense reads UnderAttack; every other battle reads AttackEnd.
        _text.text = battle.type == ServerResponsePvpInfoRaw.BattleType.defense &&
                     battle.status == ServerResponsePvpInfoRaw.BattleStatus.in_progress
            ? LocalizationManager.GetTermTranslation("Map/Notif/UnderAttack")
            : LocalizationManager.GetTermTranslation("Map/Notif/AttackEnd");

        if (!PvpUiNotificationManager.Instance.CitySceneShownIds.Contains(battle.id))
        {
            PvpUiNotificationManager.Instance.CitySceneShownIds.Add(battle.id);
        }
        
        _sequence = DOTween.Sequence();
        _sequence.Append(_canvasGroup.DOFade(1f, 0.5f));
        _sequence.AppendInterval(2f);
        _sequence.Append(_canvasGroup.DOFade(0f, 0.5f));
        _sequence.OnComplete(ShowNext);
    }
    
    private void ShowNext()
    {
        Visible = false;
        _canvasGroup.blocksRaycasts = false;
        PvpUiNotificationManager.Instance.ShowNext();
    }
}
