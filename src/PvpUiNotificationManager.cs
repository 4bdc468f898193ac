/*
 * Queues PvP battles and shows them one at a time through a single notification view.
 * ShowBattlePopups filters the server's list by scene, drops battles already shown, rewarded or
 * taken, and queues the rest by ascending id. AddToQueue queues a battle with no filtering.
 * ShowNext shows the head of the queue only while the view is hidden and nothing blocks it. It is
 * called after enqueueing, every second from Start, and by the views when they finish.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PvpUiNotificationManager : MonoBehaviour
{
    public static PvpUiNotificationManager Instance { get; private set; }
    
    [SerializeField]
    private PvpUiNotificationBase _notification;

    /// <summary>
    /// _enqueuedIds mirrors the queue so that a battle is not queued twice; an id leaves it when
    /// its battle is shown.
    /// </summary>
    private readonly Queue<ServerResponsePvpInfoRaw.Battle> _battlesQueue = new Queue<ServerResponsePvpInfoRaw.Battle>(2);
    private readonly HashSet<int> _enqueuedIds = new HashSet<int>();

    /// <summary>
    /// PvpUiNotificationSimple fills this list. It is not saved, and it keeps non-Map scenes from
    /// announcing a battle twice while this manager lives.
    /// </summary>
    public readonly List<int> CitySceneShownIds = new List<int>(2);
    
    private void Awake()
    {
        Instance = this;
    }

    private IEnumerator Start()
    {
        while (true)
        {
            // Polling shows queued battles once a panel or PvP state that blocked them clears, so
            // callers don't have to retry.
            yield return new WaitForSeconds(1f);
            ShowNext();
        }
    }

    public void ShowBattlePopups()
    {
        ShowBattlePopups(PvpManager.Instance.PvpInfo.battles);
    }

    public void ShowBattlePopups(ServerResponsePvpInfoRaw.Battle[] allBattles)
    {
        if (!Game.Storage.SaveData.Statistics.TutorialPvpMap)
        {
            return;
        }
        
        var battles = new List<ServerResponsePvpInfoRaw.Battle>(allBattles);

        if (SceneManager.GetActiveScene().name == "Map")
        {
            // && binds tighter than ||, so only attacks still in progress are dropped alongside
            // canceled and overdue battles of any type.
            battles.RemoveAll(b => b.status == ServerResponsePvpInfoRaw.BattleStatus.canceled ||
                                   b.status == ServerResponsePvpInfoRaw.BattleStatus.overdue ||
                                   b.status == ServerResponsePvpInfoRaw.BattleStatus.in_progress 
                                   && b.type == ServerResponsePvpInfoRaw.BattleType.attack);
            battles.RemoveAll(b => Game.Storage.SaveData.LastShownBattleIds is var lastShown && lastShown.Contains((uint)b.id));
            battles.RemoveAll(b => Game.Storage.SaveData.LastRewardedBattleIds is var lastRewarded && lastRewarded.ContainsKey((uint)b.id));
            battles.RemoveAll(b => b.taken == true);
        }
        else
        {
            // Outside Map, only in-progress defenses and attacks that ended in a win or a defeat
            // remain.
            battles.RemoveAll(b => !(b.type == ServerResponsePvpInfoRaw.BattleType.defense &&
                                     b.status == ServerResponsePvpInfoRaw.BattleStatus.in_progress ||
                                     b.type == ServerResponsePvpInfoRaw.BattleType.attack &&
                                     (b.status == ServerResponsePvpInfoRaw.BattleStatus.defeat ||
                                      b.status == ServerResponsePvpInfoRaw.BattleStatus.win)));
            battles.RemoveAll(b => Game.Storage.SaveData.LastShownBattleIds is var lastShown && lastShown.Contains((uint)b.id));
            battles.RemoveAll(b => Game.Storage.SaveData.LastRewardedBattleIds is var lastRewarded && lastRewarded.ContainsKey((uint)b.id));
            battles.RemoveAll(b => CitySceneShownIds.Contains(b.id));
            battles.RemoveAll(b => b.taken == true);
        }
        
        battles.Sort((b1,b2) => b1.id.CompareTo(b2.id));
        
        for (int i = 0; i < battles.Count; i++)
        {
            if (!_enqueuedIds.Contains(battles[i].id))
            {
                _battlesQueue.Enqueue(battles[i]);
                _enqueuedIds.Add(battles[i].id);
            }
        }

        ShowNext();
    }

    public void AddToQueue(ServerResponsePvpInfoRaw.Battle battle)
    {
        if (!_enqueuedIds.Contains(battle.id))
        {
            _battlesQueue.Enqueue(battle);
            _enqueuedIds.Add(battle.id);
        }
    }
    
    public void ShowNext()
    {
        if (_notification.Visible)
        {
            return;
        }
        
        if (_battlesQueue.Count == 0)
        {
            return;
        }
        
        // Both PvpManager checks are skipped when no PvpManager exists.
        if (PvpManager.Instance != null && PvpManager.Instance.PvpState != PvpManager.State.Idle)
        {
            return;
        }
        
        if (PvpManager.Instance != null && PvpManager.Instance.MapHidden)
        {
            return;
        }

        if (PanelManager.IsAnyVisible)
        {
            return;
        }

        var next = _battlesQueue.Dequeue();
        _notification.Show(next);
        _enqueuedIds.Remove(next.id);
    }
}
