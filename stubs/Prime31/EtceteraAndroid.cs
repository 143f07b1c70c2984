// Stand-in for Prime31's EtceteraAndroid: no device UI; alerts wait for a test to press a button, the album answers nothing (cancelled) unless a test gives a file.
using System.Collections.Generic;
using System.IO;

namespace Prime31
{
	public static class EtceteraAndroid
	{
		static string albumFile;

		public static bool ProgressDialogShowing { get; private set; }
		public static string[] LastAlert { get; private set; }
		public static readonly List<string> SavedToGallery = new List<string>();
		public static int ReviewPageOpened { get; private set; }

		// Test entry only: the file the next album prompt answers with; null (the default) answers cancelled.
		public static void SetAlbumFile(string path)
		{
			albumFile = path;
		}

		// Test entry only: presses a button of the open alert.
		public static void PressAlertButton(string button)
		{
			LastAlert = null;
			EtceteraAndroidManager.RaiseAlertButtonClicked(button);
		}

		public static void showAlert(string title, string message, string positiveButton, string negativeButton)
		{
			LastAlert = new[] { title, message, positiveButton, negativeButton };
		}

		public static void showProgressDialog(string title, string message)
		{
			ProgressDialogShowing = true;
		}

		public static void hideProgressDialog()
		{
			ProgressDialogShowing = false;
		}

		public static void promptForPictureFromAlbum(string name)
		{
			string path = albumFile;
			albumFile = null;
			if (path != null)
				EtceteraAndroidManager.RaiseAlbumChooserSucceeded(path);
		}

		// There is no device gallery: the save succeeds when the image file can be read.
		public static bool saveImageToGallery(string pathToPhoto, string title)
		{
			if (!File.Exists(pathToPhoto))
				return false;
			SavedToGallery.Add(pathToPhoto);
			return true;
		}

		public static void openReviewPageInPlayStore(bool openedFromAppStore)
		{
			ReviewPageOpened++;
		}
	}
}
