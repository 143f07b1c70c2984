// Stand-in for Velnotia's NotificationBuilder: the fluent setters fill a NotificationInstance.
namespace Velnotia.Notifications
{
	public class NotificationBuilder
	{
		readonly NotificationInstance n = new NotificationInstance();

		public NotificationBuilder(int id, string title, string text)
		{
			n.id = id;
			n.title = title;
			n.text = text;
		}

		public NotificationBuilder setDelay(long delayMilliseconds)
		{
			n.delay = delayMilliseconds;
			return this;
		}

		public NotificationBuilder setAlertOnlyOnce(bool alertOnlyOnce)
		{
			n.alertOnlyOnce = alertOnlyOnce;
			return this;
		}

		public NotificationBuilder setAutoCancel(bool autoCancel)
		{
			n.autoCancel = autoCancel;
			return this;
		}

		public NotificationBuilder setRepeating(bool repeating)
		{
			n.repeating = repeating;
			return this;
		}

		public NotificationBuilder setSound(string sound)
		{
			n.sound = sound;
			return this;
		}

		public NotificationBuilder setSmallIcon(string smallIcon)
		{
			n.smallIcon = smallIcon;
			return this;
		}

		public NotificationBuilder setLargeIcon(string largeIcon)
		{
			n.largeIcon = largeIcon;
			return this;
		}

		public NotificationBuilder setTicker(string ticker)
		{
			n.ticker = ticker;
			return this;
		}

		public NotificationBuilder setNumber(int number)
		{
			n.number = number;
			return this;
		}

		public NotificationInstance build()
		{
			return n.Copy();
		}
	}
}
