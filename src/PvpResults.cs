/*
 * Shows PvP battle results one at a time and claims the reward for the battle on screen when the
 * panel closes. Init(List) shows index 0, SwitchBattle moves a clamped index, and each shown
 * battle is recorded once in LastShownBattleIds. Close hides the panel, sets PvpManager to Idle,
 * empties the list and sends a take request for the displayed battle. The take callback pays only
 * for ids not yet in LastRewardedBattleIds.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class PvpResults : MonoBehaviour
{
    [SerializeField]
    private Text _nick;

    [SerializeField]
    private Text _buttonText;

    [SerializeField]
    private GameObject _nextBtn;

    [SerializeField]
    private GameObject _prevBtn;

    [SerializeField]
    private PvpUiBattleItem _battleItem;

    private ServerResponsePvpInfoRaw.Battle _battle;

    private List<ServerResponsePvpInfoRaw.Battle> _battles;

    private int _shownIdx;

    /// <summary>
    /// Expects a non-empty list, because index 0 is read without a check. The arrows are set after
    /// the first battle is shown, and with one battle both stay hidden.
    /// </summary>
    public void Init(List<ServerResponsePvpInfoRaw.Battle> battles)
    {
        _battles = battles;
        _shownIdx = 0;

        Init(battles[_shownIdx]);

        _nextBtn.SetActive(_battles.Count > 1 && _shownIdx < _battles.Count - 1);
        _prevBtn.SetActive(_battles.Count > 1 && _shownIdx > 0);
    }

    private void Init(ServerResponsePvpInfoRaw.Battle battle)
    {
        Logger.Info("[Battle] Show battle with id: {0}",
            battle.id);

        // A battle is marked as seen only the first time, so the save and the log count refresh
        // happen once per id, not on every switch back to it.
        if (!Game.Storage.SaveData.LastShownBattleIds.Contains((uint) battle.id))
        {
            Game.Storage.SaveData.LastShownBattleIds.Add((uint) battle.id);
            Game.Storage.Save();
            PvpManager.Instance.UpdateLogsCount();
        }

        _battle = battle;
        _battleItem.Init(_battle);

        this.gameObject.SetActive(true);

        if (battle.status == ServerResponsePvpInfoRaw.BattleStatus.win)
        {
            _nick.text = LocalizationManager.GetTermTranslation("Map/Results/WinDefense");
        }
        else
        {
            _nick.text = LocalizationManager.GetTermTranslation("Map/Results/Lose");
        }

        _buttonText.text = LocalizationManager.GetTermTranslation("Map/Results/OK");
    }

    [UsedImplicitly]
    public void SwitchBattle(bool next)
    {
        if (_battles.Count == 0)
        {
            Close(true);
            return;
        }
        if (next)
        {
            _shownIdx++;
        }
        else
        {
            _shownIdx--;
        }

        // The clamp keeps the index in range. For example, with 3 battles at index 2, next gives
        // 3, which is clamped to 2, and the next arrow hides because 2 < 2 is false.
        if (_shownIdx < 0)
        {
            _shownIdx = 0;
        }
        else if (_shownIdx >= _battles.Count)
        {
            _shownIdx = _battles.Count - 1;
        }

        _nextBtn.SetActive(_battles.Count > 1 && _shownIdx < _battles.Count - 1);
        _prevBtn.SetActive(_battles.Count > 1 && _shownIdx > 0);

        Init(_battles[_shownIdx]);
    }

    [UsedImplicitly]
    public void Close(bool isCloseBtn)
    {
        this.gameObject.SetActive(false);
        PvpManager.Instance.PvpState = PvpManager.State.Idle;
        _battles.Clear();

        // The reward request uses _battle, which still holds the displayed battle after the list
        // is cleared.
        GetReward();
        Game.Storage.Save();
    }

    [UsedImplicitly]
    public void GetReward()
    {
        PanelManager.WaitPanel(true, () => { ServerApi.PvpTake(_battle.id, PvpTakeCallback); });
    }

    private void PvpTakeCallback(ServerResponsePvpTakeRaw response)
    {
        PanelManager.WaitPanel(false);

        // A battle the poll has settled meanwhile (a defeat on screen) is not paid again.
        if (response.success && !Game.Storage.SaveData.LastRewardedBattleIds.ContainsKey((uint)_battle.id))
        {
            PvpManager.PerformRevenue(_battle, _buttonText.transform.position);
        }

        if (response.success)
        {
            Game.Storage.SaveData.LastRewardedBattleIds[(uint)_battle.id] = _battle.status;
        }
        if (response.data != null)
        {
            Game.Storage.SaveData.Power = (uint)response.data.power;
            Game.Storage.Save();
        }

        // Removal is by reference. When this follows Close, the list is already empty and nothing
        // changes.
        _battles.Remove(_battle);
    }
}
