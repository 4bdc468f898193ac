/*
 * Decides at startup whether to show the daily revenue report. Init starts a coroutine that waits
 * for the passive revenue popup and compares UTC days with the last report. It then requests the
 * daily top and waits for passive revenue and the server reply. Next it computes the capital
 * gained against the previous report's revenue. WaitForReportShow waits until no message or panel
 * is visible, saves the new baseline and shows the report. ReportWillBeShown stays true from the
 * day check until the report appears or the reply proves unusable.
 */
using System;
using System.Collections;
using BigNumber;
using UnityEngine;

public static class DailyReport
{
	public static bool ReportWillBeShown { get; private set; }

	public static FastBigNumber PassiveRevenue { get; set; }

	public static ServerResponseDailyTopRaw DailyTop { get; set; }

	public static void Init()
	{
		ReportWillBeShown = false;
		// Cleared so that the poll below waits for a fresh reply; DailyTop is assigned from
		// outside this class.
		DailyTop = null;
		Game.Instance.StartCoroutine(Delay());
	}

	private static IEnumerator Delay()
	{
		yield return null;
		// Waits at least half a second, then until the passive revenue popup is gone.
		do
		{
			yield return new WaitForSeconds(0.5f);
		}
		while (PassiveRevenuePopup.Visible);
		DateTime now = CoreExtensions.Now;
		DateTime lastTime = Game.Storage.SaveData.LastStatisticsTime;
		// A year before 2017 means there is no baseline yet, so the first report comes on a later
		// UTC day.
		if (lastTime.Year < 2017)
		{
			Game.Storage.SaveData.LastStatisticsTime = now;
			Game.Storage.SaveData.LastStatisticsCapital = Game.Storage.Capital;
			Game.Storage.Save(true);
			Logger.Info("[Report] First launch. Saving time and capital. First report will shown after 24h from now.");
			yield break;
		}
		// Days are compared in UTC. After a report at 23:00 UTC, the next start at 01:00 UTC the
		// following day shows one, but a start at 22:00 UTC the same day does not.
		if (now.ToUniversalTime().Date <= lastTime.ToUniversalTime().Date)
		{
			Logger.Info("[Report] Time not elapsed ({0} <= {1})", now.ToUniversalTime().Date, lastTime.ToUniversalTime().Date);
			yield break;
		}
		ReportWillBeShown = true;
		ServerApi.TopDailyRevenue();
		do
		{
			yield return new WaitForSeconds(0.5f);
		}
		while (Game.Instance.PassiveRevenueRoutineRunning);
		do
		{
			yield return new WaitForSeconds(0.5f);
		}
		while (DailyTop == null);
		do
		{
			yield return new WaitForSeconds(0.5f);
		}
		while (PassiveRevenuePopup.Visible);
		// A failed or empty reply cancels the report without moving the baseline, so the next
		// start tries again.
		if (!DailyTop.success || DailyTop.data == null || DailyTop.data.players.Length == 0)
		{
			ReportWillBeShown = false;
			yield break;
		}
		// Today's revenue is the capital gained since the last report.
		FastBigNumber dailyRevenue = Game.Storage.Capital - Game.Storage.SaveData.LastStatisticsCapital;
		FastBigNumber lastDailyRevenue = Game.Storage.SaveData.LastStatisticsDailyRevenue;
		if (lastDailyRevenue == null)
		{
			lastDailyRevenue = 0;
		}
		// -1 marks "no previous revenue", which gives changePercent = -101. Otherwise the ratio is a
		// percentage. For example, 150 today against 100 before gives 150, so changePercent = 50.
		FastBigNumber revenuePercent = -1;
		if (lastDailyRevenue > 0)
		{
			revenuePercent = (dailyRevenue * 100 / lastDailyRevenue);
		}
		// Caps the ratio before it is converted to Int32.
		if (revenuePercent > CoreExtensions.Num1M)
		{
			revenuePercent = CoreExtensions.Num1M;
		}
		float changePercent = FastBigNumber.ToInt32(revenuePercent) * 1f - 100f;
		Game.Instance.StartCoroutine(WaitForReportShow(dailyRevenue, lastDailyRevenue, changePercent));
	}

	private static IEnumerator WaitForReportShow(FastBigNumber dailyRevenue, FastBigNumber lastDailyRevenue, float changePercent)
	{
		while (MessageBox.AnyMessageActive || PanelManager.IsAnyVisible)
		{
			yield return new WaitForSeconds(0.5f);
		}
		yield return null;
		// The baseline is saved just before showing, so capital earned while waiting counts toward
		// the next day. Today's revenue becomes the next comparison.
		Game.Storage.SaveData.LastStatisticsTime = CoreExtensions.Now;
		Game.Storage.SaveData.LastStatisticsCapital = Game.Storage.Capital;
		Game.Storage.SaveData.LastStatisticsDailyRevenue = dailyRevenue;
		Game.Storage.Save(true);
		Debug.LogFormat("div: {0:F3}% rev: {1} lstRev: {2}", changePercent, CoreExtensions.MoneyFormat(dailyRevenue, true), CoreExtensions.MoneyFormat(lastDailyRevenue, true));
		MessageBox.Show(MessageBox.ViewType.DayliReport, "Msg/Secretary/Report/Title", " ", null, null, "Msg/Secretary/Report/OK");
		ReportWillBeShown = false;
	}
}
