/*
 * Shows a navigation button only outside its target scene and counts notification messages on a
 * badge. On click, it reports and clears the count, then asks for a push or a switch to that
 * scene.
 */
using UnityEngine;

public class SceneChangeButton : MonoBehaviour
{
	public string scene;
	public bool push;
	public string notification;

	public UILabel badge;
	public int count;

	public bool unlocked = true;

	public void LevelLoad()
	{
		if(unlocked)
		{
			// Notifications are counted only while another scene is loaded.
			if(!string.IsNullOrEmpty(notification) && scene != Application.loadedLevelName)
				Messenger.AddListener(notification,OnNotification);

			if(Application.loadedLevelName == scene)
				gameObject.SetActive(false);
			else
				gameObject.SetActive(true);

			Refresh();
		}

	}

	private void OnNotification()
	{
		count ++;
		Refresh();
	}

	private void Refresh()
	{
		badge.text = count.ToString();
		badge.gameObject.SetActive(count > 0);
	}

	private void OnClick()
	{
		Messenger.Broadcast("SeenShit",count);
		count = 0;
		badge.gameObject.SetActive(false);

		Messenger.Broadcast(push ? "PushScene":"SwitchScene",scene);
	}
}
