/*
 * Checks a street guest's thought bubble. The test waits for a randomly spawned street guest and
 * taps it. It checks that the bubble shows the guest's quote without the lure button while the
 * guest stands still. It then taps the bubble and checks for exactly one close message, a hidden
 * bubble and a guest that moves again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SpeechBubbleJobTests
{
	[Fact]
	public void TappedStreetGuestShowsItsQuoteAndTappingTheBubbleClosesItAndWalksOn()
	{
		GuestJobsTests.Fresh();
		MonsterSpawner spawner = GuestJobsTests.Hotel.Street();
		SpeechBubble bubble = GuestJobsTests.Bubble();
		bubble.gameObject.AddComponent<BoxCollider>();
		// The collider and the button wired to Click let UICamera.Click tap the bubble the way a
		// player would.
		bubble.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(bubble.Click));
		HotelMonster guest = null;
		// Polls one frame at a time, for at most 300 frames, until the spawner holds a guest of
		// street type RANDOM.
		for (int i = 0; i < 300 && guest == null; i++)
		{
			GuestJobsTests.Frames(1);
			guest = spawner.GetComponentsInChildren<HotelMonster>().FirstOrDefault(m => m.streetType == StreetType.RANDOM);
		}
		GuestJobsTests.Frames(3);
		List<string> closed = new List<string>();
		// The listener is registered before either tap, so the close message is counted exactly
		// once.
		Messenger.AddListener("MonsterThoughtClosed", () => closed.Add(guest.name));

		Assert.True(UICamera.Click(guest.gameObject));
		GuestJobsTests.Frames(3);
		Assert.True(bubble.gameObject.activeInHierarchy);
		Assert.False(bubble.lureButton.activeSelf);
		Assert.Contains(guest.Text, new[] { "What a lovely street for a stroll.", "I could do with a nice room tonight.", "It is late and I am so sleepy." });
		// The label holds the quote between NGUI colour markup and its closing [-] tag.
		Assert.Equal("[FFFFFF]" + guest.Text + "[-]", bubble.label.text);
		Vector3 at = guest.transform.position;
		GuestJobsTests.Frames(3);
		// The guest's position is unchanged after three more frames, so it waits while its bubble
		// is open.
		Assert.Equal(at, guest.transform.position);

		Assert.True(UICamera.Click(bubble.gameObject));
		GuestJobsTests.Frames(3);

		Assert.Single(closed);
		Assert.False(bubble.gameObject.activeInHierarchy);
		Assert.NotEqual(at, guest.transform.position);
	}
}
