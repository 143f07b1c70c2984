/*
 * Hidden popup that reports out-of-date save data, with a Delete action that clears saved
 * progress.
 */
using UnityEngine;

public class SaveDataPopup : MonoBehaviour {

	public UILabel label;
	string format;
	
	void Awake()
	{
		// The label's authored text is kept as the format, so {0} receives the old version and {1}
		// the new one.
		format = label.text;
		Messenger.AddListener<int, int>("SaveDataOutOfDate", Popup);
		Messenger.MarkAsPermanent("SaveDataOutOfDate");
		gameObject.SetActive(false);
	}
	
	void Popup(int oldVersion, int newVersion)
	{
		label.text = string.Format(format, oldVersion, newVersion);
		gameObject.SetActive(true);
	}

	public void Delete()
	{
		Game game = FindObjectOfType<Game>();
		if(Game.networkSavesEnabled)
			game.SendMessage("DeleteProfile");
		else
			PlayerPrefs.DeleteAll();
	}
}
