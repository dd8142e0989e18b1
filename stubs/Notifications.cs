// Stands in for Simple Android Notifications' NotificationManager (Assets.SimpleAndroidNotifications),
// only what the game calls. NotificationParams and NotificationIcon are the game's own (src/Assets),
// compiled into the game assembly, which this assembly cannot reference: so SendCustom takes the
// parameters as object and reads their public Id, Title and Delay fields.
// Nothing is posted: scheduled notifications are kept by id in NotificationManager.scheduled (the
// NotificationParams object as sent, Delay included). Sending with an id already scheduled replaces
// it; Cancel removes it. Each send and cancel prints one line (id, title, delay).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public static class NotificationManager
	{
		public static readonly Dictionary<int, object> scheduled = new Dictionary<int, object>();

		public static int SendCustom(object notificationParams)
		{
			FieldInfo idField = notificationParams.GetType().GetField("Id", BindingFlags.Public | BindingFlags.Instance);
			if (idField == null || idField.FieldType != typeof(int))
				throw new ArgumentException("expects NotificationParams (int Id field)", "notificationParams");
			int id = (int)idField.GetValue(notificationParams);
			scheduled[id] = notificationParams;
			Debug.Log("Notifications: #" + id + " \"" + Field(notificationParams, "Title") + "\" scheduled in " + Field(notificationParams, "Delay"));
			return id;
		}

		public static void Cancel(int id)
		{
			scheduled.Remove(id);
			Debug.Log("Notifications: #" + id + " cancelled");
		}

		static object Field(object notificationParams, string name)
		{
			return notificationParams.GetType().GetField(name)?.GetValue(notificationParams);
		}
	}
}
