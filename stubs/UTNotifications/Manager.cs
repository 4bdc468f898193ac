// Stand-in for UTNotifications, written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
	/// <summary>A notification the game asked for: at a time, or after some seconds.</summary>
	public class ScheduledNotification
	{
		public DateTime? TriggerAt;
		public int? TriggerInSeconds;
		public string Title, Text;
		public int Id;
		public IDictionary<string, string> UserData;
	}

	/// <summary>
	/// Records the notifications scheduled (<see cref="Scheduled"/>; cancelling clears it). After
	/// Initialize it sends a local push token (<see cref="LocalToken"/>) on the next frame.
	/// </summary>
	public class Manager
	{
		public const string LocalProvider = "FCM", LocalToken = "local-push-token";

		public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);

		public static Manager Instance { get; } = new Manager();

		public static readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();

		public event OnSendRegistrationIdHandler OnSendRegistrationId;

		public bool Initialize(bool willHandleReceivedNotifications)
		{
			Action send = null;
			send = () => { EngineLoop.OnFrame -= send; OnSendRegistrationId?.Invoke(LocalProvider, LocalToken); };
			EngineLoop.OnFrame += send;
			return true;
		}

		public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null)
			=> Add(new ScheduledNotification { TriggerAt = triggerDateTime, Title = title, Text = text, Id = id, UserData = userData });

		public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null)
			=> Add(new ScheduledNotification { TriggerInSeconds = triggerInSeconds, Title = title, Text = text, Id = id, UserData = userData });

		static void Add(ScheduledNotification n)
		{
			Scheduled.RemoveAll(s => s.Id == n.Id);
			Scheduled.Add(n);
		}

		public void CancelAllNotifications() => Scheduled.Clear();

		public void SetBadge(int badgeNumber) { }
	}
}
