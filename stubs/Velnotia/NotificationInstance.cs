// Stand-in for Velnotia's NotificationInstance: one notification's settings.
using System;
using UnityEngine;

namespace Velnotia.Notifications
{
	[Serializable]
	public class NotificationInstance
	{
		public int id;
		public string title;
		public string text;
		public long delay;
		public bool alertOnlyOnce;
		public bool autoCancel;
		public bool repeating;
		public string sound;
		public string smallIcon;
		public string largeIcon;
		public string ticker;
		public int number;

		public NotificationInstance Copy()
		{
			return (NotificationInstance)MemberwiseClone();
		}

		public void Print()
		{
			Debug.Log(string.Format("Notification {0}: \"{1}\" \"{2}\" in {3} ms, ticker \"{4}\", number {5}, sound {6}, icons {7}/{8}, alertOnlyOnce {9}, autoCancel {10}, repeating {11}",
				id, title, text, delay, ticker, number, sound, smallIcon, largeIcon, alertOnlyOnce, autoCancel, repeating));
		}
	}
}
