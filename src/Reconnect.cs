/*
 * Runs once on start to bring the game back to its home state and log in again. It leaves any
 * dialogue, pops the UI to its base and clears the cached country list. If an error message is
 * stored, it shows an alert first, and the login restarts from that alert's callback.
 */
using UnityEngine;

public class Reconnect : MonoBehaviour {
	// Use this for initialization
	void Start () {
		Messenger.Broadcast("LeaveDialogue");
		UIElement.PopToBase();
		MapLocation.countries = null;

		//close the keyboard
		Messenger.Broadcast("Reconnecting");

		if (SceneManager.errorMessage != null)
		{
			// When an update is forced, the callback first opens the store page and then restarts.
			if (SceneManager.forceUpdate)
				Messenger.Broadcast<string, string, string, EventDelegate.Callback>("AlertPopupCB", "Error", SceneManager.errorMessage, "Icon_na", OpenStorePage);
			else
				Messenger.Broadcast<string, string, string, EventDelegate.Callback>("AlertPopupCB", "Error", SceneManager.errorMessage, "Icon_na", Restart);	
		}
		else
		{
			Restart();
		}
	}
	
	void Restart()
	{
		Game.ForceEnableInput();
		
		Game game = FindObjectOfType<Game>();
		game.isHome = true;
		game.AttemptLogin();
	}
	
	void OpenStorePage()
	{
		Prime31.EtceteraAndroid.openReviewPageInPlayStore(false);
		Restart();
	}
}
