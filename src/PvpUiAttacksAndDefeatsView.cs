/*
 * Lists the player's PvP battles in two pooled contents, attacks and defenses, and switches
 * between their tabs. Each enable rebuilds both lists from PvpManager's PvpInfo. Old rows are
 * despawned to the pool, and new rows are spawned from _template and initialised with their
 * battle.
 */
using System.Collections.Generic;
using EZ_Pooling;
using JetBrains.Annotations;
using UnityEngine;

public class PvpUiAttacksAndDefeatsView : MonoBehaviour
{
    [SerializeField]
    private RectTransform _contentAttacks;

    [SerializeField]
    private RectTransform _contentDefeats;

    [SerializeField]
    private PvpUiBattleItem _template;

    [SerializeField]
    private RectTransform _tabAttacks;

    [SerializeField]
    private RectTransform _tabDefenses;

    private void Awake()
    {
        // The attacks tab is the one shown first.
        SwitchTab(true);
    }

    private void OnEnable()
    {
        Redraw();
    }

    [UsedImplicitly]
    public void Clear()
    {
        // Walks the children from last to first, so the indices still to visit stay valid if a
        // despawned child leaves this parent. Inactive children are left alone.
        for (int i = _contentAttacks.childCount - 1; i >= 0; i--)
        {
            var item = _contentAttacks.GetChild(i);
            if (!item.gameObject.activeSelf)
            {
                continue;
            }

            EZ_PoolManager.Despawn(item);
        }

        for (int i = _contentDefeats.childCount - 1; i >= 0; i--)
        {
            var item = _contentDefeats.GetChild(i);
            if (!item.gameObject.activeSelf)
            {
                continue;
            }

            EZ_PoolManager.Despawn(item);
        }
    }

    public void Redraw()
    {
        var battles = PvpManager.Instance.PvpInfo.battles;

        var attacksBattles = new List<ServerResponsePvpInfoRaw.Battle>(30);
        var defenseBattles = new List<ServerResponsePvpInfoRaw.Battle>(10);
        var maxId = -1;
        for (int i = 0; i < battles.Length; i++)
        {
            // Overdue battles are never listed. PvpUiBattleItem.Init throws for any status it has
            // no case for, and overdue is not one of its cases.
            if (battles[i].status == ServerResponsePvpInfoRaw.BattleStatus.overdue)
            {
                continue;
            }
            if (maxId < battles[i].id)
            {
                maxId = battles[i].id;
            }
            // Anything that is not an attack, including a defense, goes to the defense list.
            if (battles[i].type == ServerResponsePvpInfoRaw.BattleType.attack)
            {
                attacksBattles.Add(battles[i]);
            }
            else
            {
                defenseBattles.Add(battles[i]);
            }
        }

        Clear();
        FillContent(_contentAttacks, attacksBattles);
        FillContent(_contentDefeats, defenseBattles);

        PvpManager.Instance.UpdateLogsCount();
    }

    private void FillContent(RectTransform content, List<ServerResponsePvpInfoRaw.Battle> battles)
    {
        for (int i = 0; i < battles.Count; i++)
        {
            var item = EZ_PoolManager.Spawn(_template.transform, Vector3.zero, Quaternion.identity).gameObject;
            item.transform.SetParent(content);
            // SetParent keeps world scale by default, so the local scale is reset to one after it.
            item.transform.localScale = Vector3.one;
            item.GetComponent<PvpUiBattleItem>().Init(battles[i]);
            item.SetActive(true);
        }
    }

    [UsedImplicitly]
    public void SwitchTab(bool attacks)
    {
        // Tabs swap by x position only: the shown tab sits at x 0 and the other at x 7000. Both
        // stay active and keep their y.
        if (attacks)
        {
            var pos = _tabAttacks.anchoredPosition;
            pos.x = 0;
            _tabAttacks.anchoredPosition = pos;

            pos = _tabDefenses.anchoredPosition;
            pos.x = 7000;
            _tabDefenses.anchoredPosition = pos;
        }
        else
        {
            var pos = _tabAttacks.anchoredPosition;
            pos.x = 7000;
            _tabAttacks.anchoredPosition = pos;

            pos = _tabDefenses.anchoredPosition;
            pos.x = 0;
            _tabDefenses.anchoredPosition = pos;
        }
    }
}
