/*
 * Lets the player choose between a save loaded from the server and the local save, then applies
 * the choice and requests server info again. Show fills both toggle views and preselects the
 * server save. If the server save has more restarts than the local one, Apply skips confirmation;
 * otherwise it asks first, showing the chosen save's restart count.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using JetBrains.Annotations;

public class ProgressAlert : MonoBehaviour
{
    public enum ProgressSource
    {
        Server,
        Local
    }

    [SerializeField] private ProgressAlertToggleUi _remote;
    [SerializeField] private ProgressAlertToggleUi _local;
    [SerializeField] private Panel _panel;
    [SerializeField] private Text _text;
    private Button _okButton;
    private ToggleGroup _toggleGroup;
    private ProgressSource _source;
    private Storage.Data _remoteData;
    private bool _restore;
    private bool _canChoose = true;

    private void Awake()
    {
        _okButton = GetComponentInChildren<Button>();
        _toggleGroup = GetComponentInChildren<ToggleGroup>();
    }

    private void OnEnable()
    {
        _toggleGroup.SetAllTogglesOff();
        _okButton.interactable = false;
    }

    [UsedImplicitly]
    public void OnToggleChanged(int id)
    {
        _okButton.interactable = _toggleGroup.AnyTogglesOn();
        // Toggle ids map onto ProgressSource: 0 for Server and 1 for Local.
        _source = (ProgressSource)id;
    }

    [UsedImplicitly]
    public void Apply()
    {
        if (!_canChoose)
        {
            // With no choice allowed, the choice is applied as if Yes had been pressed, using the
            // current source.
            ApplyConfirmed(1);
            return;
        }
        var sourceText = _source == ProgressSource.Server ? "ProgressAlert/Msg/InfoServer" : "ProgressAlert/Msg/InfoLocal";
        var chosenData = _source == ProgressSource.Server ? _remoteData : Game.Storage.SaveData;
        var text = LocalizationManager.GetTermTranslation(sourceText);
        text = string.Format(text, chosenData.Statistics.GameRestartCount);
        MessageBox.Show(MessageBox.ViewType.Secretary,
            "ProgressAlert/Msg/Title",
            text,
            "ProgressAlert/Msg/Yes",
            "ProgressAlert/Msg/No",
            null,
            ApplyConfirmed);
    }

    private void ApplyConfirmed(int btn)
    {
        // Only button 1 proceeds; any other reply leaves the panel open.
        if (btn != 1)
            return;
        if (_source == ProgressSource.Server)
        {
            // On restore, the remote save keeps the local Power and CouncilPrevPower values before
            // it replaces the local data.
            if (_restore)
            {
                _remoteData.Power = Game.Storage.SaveData.Power;
                _remoteData.CouncilPrevPower = Game.Storage.SaveData.CouncilPrevPower;
            }
            Game.Storage.SetData(_remoteData);
            FindObjectOfType<BuildingSelector>().DoWork();
            TutorialManager.Instance.SetTutorialStep();
            Game.Instance.ImmersiveView.SetImmersiveMode();
            Game.Instance.SetFlag();
            Game.UpdateSoundAndMusic();
            ChangeBackground.Instance.SetBackground();
            if (_restore) 
                ServerApi.Restore(true);
        }
        else
        {
            // Keeping the local save reports it to the server unless restoring. A save without a
            // country code starts the initial dialog with the profile alert skipped.
            if(!_restore)
                ServerApi.Progress(true);
            if(string.IsNullOrEmpty(Game.Storage.SaveData.CountryCode))
            {
                TutorialManager.Instance.SkipProfileAlert = true;
                TutorialManager.Instance.ShowInitialDialog();
            }
        }
        ServerApi.PvpGetInfo();
        ServerApi.MoonGetInfo();
        ServerApi.GetProfileSummary();
        _panel.Hide();
    }

    public void Show(Storage.Data remoteData, bool restore = false)
    {
        _restore = restore;
        // A choice is allowed when the server save has no more restarts than the local one: remote
        // 3 with local 5 allows it, remote 6 with local 5 doesn't.
        _canChoose = remoteData.Statistics.GameRestartCount <= Game.Storage.SaveData.Statistics.GameRestartCount;
        _text.text = _canChoose ? LocalizationManager.GetTermTranslation("ProgressAlert/InfoCanChoose") : LocalizationManager.GetTermTranslation("ProgressAlert/InfoNoChoose");
        _panel.Show();
        _remoteData = remoteData;
        _remote.Init(_remoteData, Game.Storage.SaveData);
        _local.Init(Game.Storage.SaveData, _remoteData, !_canChoose);
        _remote.GetComponent<Toggle>().isOn = true;
        _source = ProgressSource.Server;
    }
}
