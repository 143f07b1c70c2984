// Stand-in for Prime31's EtceteraAndroidManager: the alert and picture-chooser events, raised by the EtceteraAndroid stand-in.
using System;

namespace Prime31
{
	public static class EtceteraAndroidManager
	{
		public static event Action<string> alertButtonClickedEvent;
		public static event Action<string> photoChooserSucceededEvent;
		public static event Action<string> albumChooserSucceededEvent;

		internal static void RaiseAlertButtonClicked(string button)
		{
			if (alertButtonClickedEvent != null)
				alertButtonClickedEvent(button);
		}

		internal static void RaiseAlbumChooserSucceeded(string path)
		{
			if (albumChooserSucceededEvent != null)
				albumChooserSucceededEvent(path);
		}
	}
}
