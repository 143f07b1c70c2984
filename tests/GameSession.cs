using System.IO;
using DG.Tweening;
using UnityEngine;

// What the boot scene leaves behind for a job's scene, without the server: a fresh engine and
// Messenger, the shipped save data behind SaveManager's Get_/Set_/Mod_ messages, and a loaded save.
public static class GameSession
{
	public static SaveManager Fresh(string level = "Hotel")
	{
		Engine.Reset();
		DOTween.KillAll();
		Messenger.eventTable.Clear();
		Messenger.permanentMessages.Clear();
		Engine.persistentDataPath = Path.Combine(Path.GetTempPath(), "mh-tests-" + Path.GetRandomFileName());
		Directory.CreateDirectory(Engine.persistentDataPath);
		PlayerPrefs.DeleteAll();
		UILocalize.localize = Localization.Get;
		Game.SaveLoaded = true;
		StartScene.BaseLayer(new GameObject("Base UI"));
		SaveManager save = SaveManager.Instance;
		Application.LoadLevel(level);
		Engine.Step(0.02f);
		return save;
	}

	public static void Step(float seconds, float frame = 0.1f)
	{
		for (float t = 0; t < seconds; t += frame)
			Engine.Step(frame);
	}
}
