// Stand-in for Velnotia's AndroidNotifications: scheduled notifications are kept in a list that can be read, cancelled and cleared; nothing is shown.
using System;
using System.Collections.Generic;

namespace Velnotia.Notifications
{
	public static class AndroidNotifications
	{
		class Entry
		{
			public NotificationInstance notification;
			public DateTime fireTime;
		}

		static readonly List<Entry> entries = new List<Entry>();

		public static IList<NotificationInstance> Scheduled
		{
			get { return entries.ConvertAll(e => e.notification).AsReadOnly(); }
		}

		// A notification with the id of an earlier one replaces it.
		public static void scheduleNotification(NotificationInstance notification)
		{
			entries.RemoveAll(e => e.notification.id == notification.id);
			entries.Add(new Entry { notification = notification, fireTime = DateTime.UtcNow.AddMilliseconds(notification.delay) });
		}

		public static void cancelNotification(int id)
		{
			entries.RemoveAll(e => e.notification.id == id);
		}

		// Cancels those not yet shown.
		public static void cancelAll()
		{
			DateTime now = DateTime.UtcNow;
			entries.RemoveAll(e => e.fireTime > now);
		}

		// Clears those already shown.
		public static void clearAll()
		{
			DateTime now = DateTime.UtcNow;
			entries.RemoveAll(e => e.fireTime <= now);
		}
	}
}
