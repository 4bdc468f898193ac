/*
 * Fills the statistics panel from the saved game data each time it is enabled, and offers a
 * restore action that asks the server for saved progress and then shows either a failure message
 * or the progress alert.
 */
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class StatisticsView : MonoBehaviour
{
	[SerializeField] Text _tapCount;
	[SerializeField] Text _feiCount;
	[SerializeField] Text _resurrections;
	[SerializeField] Text _time;
	[SerializeField] Text[] _superabilityCount;

	void OnEnable()
	{
		Storage.Data data = Game.Storage.SaveData;
		Storage.Data.StatisticsState stat = data.Statistics;
		_tapCount.text = stat.TapCount.ToString();
		_feiCount.text = stat.InvestorBonusCount.ToString();
		_resurrections.text = stat.GameRestartCount.ToString();
		// The loop follows the saved usage array's length, so _superabilityCount needs at least
		// that many Text entries.
		for (int i = 0; i < stat.SuperAbilityUsageCount.Length; i++)
		{
			_superabilityCount[i].text = stat.SuperAbilityUsageCount[i].ToString();
		}
		_time.text = string.Format(LocalizationManager.GetTermTranslation("Statistics/Stat/TimeFormat"), data.ActiveGameDuration);
	}

	[UsedImplicitly]
	public void RestoreProgress()
	{
		ServerApi.Restore(false, OnRestoreProgressComplete);
	}
	
	static void OnRestoreProgressComplete(bool success, Storage.Data data)
	{
		// A failed call and a missing payload both lead to the same no-restore message.
		if (!success || data == null)
		{
			MessageBox.Show(
				MessageBox.ViewType.Secretary,
				"ProgressAlert/NoRestore/Title",
				"ProgressAlert/NoRestore/Info",
				null,
				null,
				"ProgressAlert/NoRestore/OK",
				null
			);
			return;
		}

		Game.Instance.ProgressAlert.Show(data, true);
	}
}
