/*
 * Schedules local Android notifications through SimpleAndroidNotifications: a challenge reminder
 * (ID 1) after one hour and a daily gift reminder (ID 2) after 24 hours. Both are skipped while
 * enabled is false.
 */
using UnityEngine;
using Assets.SimpleAndroidNotifications;

class Notifications
{
	/// <summary>
	/// GameManager.ToggleNotifications sets this from the saved setting.
	/// </summary>
	public static bool enabled = true;

	public static void CancelAll()
	{
		// Clears both scheduled IDs.
		NotificationManager.Cancel(1);
		NotificationManager.Cancel(2);
	}

	public static void QuestNotification()
	{
		if (!enabled) return;

		NotificationParams parameters = new NotificationParams
		{
			Id = 1,
			Delay = System.TimeSpan.FromHours(1),
			Title = "New Challenge!",
			Message = "Complete a new challenge for a reward!",
			Ticker = "New Bouncy Castle Challenge!",
			Sound = false,
			Vibrate = false,
			Light = true,
			SmallIcon = NotificationIcon.Star,
			SmallIconColor = new Color(0.223f, 0.486f, 1),
			LargeIcon = "app_icon"
		};

		NotificationManager.SendCustom(parameters);
	}

	public static void CancelQuestNotification()
	{
		// Clears only the challenge reminder, leaving the gift reminder scheduled.
		NotificationManager.Cancel(1);
	}

	public static void GiftNotification()
	{
		if (!enabled) return;

		NotificationParams parameters = new NotificationParams
		{
			Id = 2,
			Delay = System.TimeSpan.FromHours(24),
			Title = "Daily Gift!",
			Message = "Come open your daily gift!",
			Ticker = "Bouncy Castle: Free Daily Gift",
			Sound = false,
			Vibrate = true,
			Light = true,
			SmallIcon = NotificationIcon.Star,
			SmallIconColor = new Color(0.223f, 0.486f, 1),
			LargeIcon = "app_icon"
		};
		
		NotificationManager.SendCustom(parameters);
	}
}
