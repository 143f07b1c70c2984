/*
 * Fades a treasure's gift and glow sprites out while the icon overlaps travel nodes or other
 * treasure, and back in once the touching list is empty. A two-second check drops destroyed
 * colliders from that list. Clicking a visible icon awards the "TreasureValue" property through a
 * hard-currency collect effect, opens the treasure and deactivates the icon.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class TreasureIcon : MonoBehaviour 
{
	public bool Visible { get { return visible; } }

	private const float fadeTime = 0.15f;

	private tk2dSprite giftSprite;
	public tk2dSprite glowSprite;

	private List<Collider2D> touching;
	private bool visible = true;

	#region MonoBehaviour
	void Awake()
	{
		touching = new List<Collider2D>();
		giftSprite = GetComponent<tk2dSprite>();
	}

	void Start()
	{
		InvokeRepeating("UpdateCollisions", 2, 2f);
	}

	void UpdateCollisions()
	{
		// Iterates from the end so RemoveAt doesn't skip entries. Destroyed colliders test as
		// false and never send an exit.
		for (int i = touching.Count; i > 0; i--)
		{
			if (!touching[i - 1])
			{
				touching.RemoveAt(i - 1);
			}
		}

		if (!visible && touching.Count == 0)
		{
			Show();
		}
	}

	void OnClick()
	{
		if (visible)
		{
			transform.position = new Vector3(transform.position.x, transform.position.y, 10);
			int treasureValue = Messenger.Request<int, string>("GetIntProperty", "TreasureValue");
			Messenger.Broadcast("SpawnFloatFlopCollect", FloatToUI.Type.HardCurrency, treasureValue, "Icon_hard_currency", this.gameObject);

			// Open the treasure in another layer because we themed it out
			Messenger.Broadcast("OpenTreasure");
			gameObject.SetActive(false);
		}
	}

	void OnTriggerEnter2D(Collider2D col)
	{
		if (col.gameObject.tag.Equals("TreasureNode"))
		{
			TreasureIcon otherIcon = col.GetComponent<TreasureIcon>();

			if (!touching.Contains(col))
			{
				touching.Add(col);
			}
			// Two visible treasures hide one of themselves by coin flip, while a travel node below
			// always hides this icon.
			if (visible && otherIcon.Visible)
			{
				if (Random.value > 0.5f)
				{
					Hide();
				}
				else
				{
					otherIcon.Hide();
				}
			}
		}
		
		else if (col.gameObject.tag.Equals("TravelNode"))
		{
			if (!touching.Contains(col))
			{
				touching.Add(col);
			}

			if (visible)
			{
				Hide();
			}
		}
	}

	void OnTriggerExit2D(Collider2D col)
	{
		if (col.gameObject.tag.Equals("TravelNode") || col.gameObject.tag.Equals("TreasureNode"))
		{
			if (touching.Contains(col))
			{
				touching.Remove(col);
			}

			if (!visible && touching.Count == 0)
			{
				Show();
			}
		}
	}

	#endregion

	public void Hide()
	{
		visible = false;

		// Killing the sprite's running fade first lets Hide and Show reverse each other mid-fade.
		// SetId(sprite) is what that DOKill matches.
		giftSprite.DOKill(false);
		DOTween.ToAlpha(() => giftSprite.color, c => giftSprite.color = c, 0f, fadeTime).SetId(giftSprite);

		glowSprite.DOKill(false);
		DOTween.ToAlpha(() => glowSprite.color, c => glowSprite.color = c, 0f, fadeTime).SetId(glowSprite);
	}

	void Show()
	{
		visible = true;

		giftSprite.DOKill(false);
		DOTween.ToAlpha(() => giftSprite.color, c => giftSprite.color = c, 1f, fadeTime).SetId(giftSprite);

		glowSprite.DOKill(false);
		DOTween.ToAlpha(() => glowSprite.color, c => glowSprite.color = c, 1f, fadeTime).SetId(glowSprite);
	}
}
