/*
 * Exercises Messenger's typed broadcast, request and cleanup, using listeners shaped like
 * SaveManager's Get_/Set_/Mod_ handlers that find their key through Messenger.CurrentMessage. The
 * tests check that messages marked permanent survive Cleanup while other messages are dropped.
 * They also check that removing a listener after Cleanup does no harm, and that removing the last
 * listener leaves no table entry behind.
 */
using System.Collections.Generic;
using Xunit;

public class MessengerTests
{
	// Saved values behind Get_/Set_/Mod_ messages, registered the way SaveManager.Init does.
	private readonly Dictionary<string, int> saved = new Dictionary<string, int> { { "XP", 10 } };

	/// <summary>
	/// Permanent marks are cleared first so that Cleanup drops every entry, including entries an
	/// earlier test made permanent.
	/// </summary>
	private static void ResetMessenger()
	{
		Messenger.permanentMessages.Clear();
		Messenger.Cleanup();
	}

	/// <summary>
	/// Each prefix used here ("Get_", "Set_", "Mod_") is four characters long, so "Mod_XP" gives
	/// "XP".
	/// </summary>
	private string KeyOf(string message)
	{
		return message.Substring(4);
	}

	private int GetCallback()
	{
		return saved[KeyOf(Messenger.CurrentMessage)];
	}

	private void SetCallback(int value)
	{
		saved[KeyOf(Messenger.CurrentMessage)] = value;
	}

	private void ModCallback(int delta)
	{
		string key = KeyOf(Messenger.CurrentMessage);
		// The key is read before the nested broadcast. For Mod_XP with 5, the Set_XP listener
		// stores 10 + 5 = 15.
		Messenger.Broadcast<int>("Set_" + key, saved[key] + delta);
	}

	private int Get(string key)
	{
		return saved[key];
	}

	[Fact]
	public void BroadcastRequestAndCleanupKeepPermanentListeners()
	{
		ResetMessenger();
		Messenger.AddListener<int>("Get_XP", GetCallback);
		Messenger.AddListener<int>("Set_XP", SetCallback);
		Messenger.AddListener<int>("Mod_XP", ModCallback);
		Messenger.AddListener<int, string>("GetInt", Get);
		foreach (string message in new[] { "Get_XP", "Set_XP", "Mod_XP", "GetInt" })
		{
			Messenger.MarkAsPermanent(message);
		}

		int levelUps = 0;
		Messenger.AddListener("LevelUp", () => { levelUps++; });

		Messenger.Broadcast("Mod_XP", 5);
		Messenger.Broadcast("LevelUp");
		Messenger.Broadcast("NobodyListens");

		Assert.Equal(15, Messenger.Request<int>("Get_XP"));
		Assert.Equal(15, Messenger.Request<int, string>("GetInt", "XP"));
		// The overload with one type parameter and an argument reaches the same GetInt listener.
		Assert.Equal(15, Messenger.Request<int>("GetInt", "XP"));
		// A request that no listener answers yields default(int), which is 0.
		Assert.Equal(0, Messenger.Request<int>("NobodyAnswers"));
		Assert.Equal(1, levelUps);
		Assert.Null(Messenger.CurrentMessage);

		Messenger.Cleanup();

		Assert.True(Messenger.IsTableClean);
		Assert.False(Messenger.eventTable.ContainsKey("LevelUp"));
		Messenger.Broadcast("LevelUp");
		Assert.Equal(1, levelUps);
		Messenger.Broadcast("Set_XP", 2);
		Assert.Equal(2, Messenger.Request<int>("Get_XP"));
	}

	[Fact]
	public void RemovingAListenerAfterCleanupIsHarmless()
	{
		ResetMessenger();
		int hits = 0;
		Callback listener = () => hits++;
		Messenger.AddListener("OnUnfocus", listener);
		Messenger.Cleanup();

		// Removing a listener from the emptied table must not throw.
		Messenger.RemoveListener("OnUnfocus", listener);

		Messenger.AddListener("OnUnfocus", listener);
		Assert.False(Messenger.IsTableClean);
		Messenger.Broadcast("OnUnfocus");
		Messenger.RemoveListener("OnUnfocus", listener);
		Messenger.Broadcast("OnUnfocus");
		Assert.Equal(1, hits);
		Assert.False(Messenger.eventTable.ContainsKey("OnUnfocus"));
	}
}
