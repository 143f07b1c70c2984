/*
 * Fades a photo marker's sprites out while it overlaps travel, treasure or other photo nodes, and
 * back in once nothing overlaps. Trigger enter and exit keep the touching list. A check every two
 * seconds drops destroyed colliders, which never send an exit. Clicking a visible icon opens the
 * photo menu and passes this icon through "SetPhotoInfo".
 */
using UnityEngine;
using DG.Tweening;

public class PhotoIcon : MonoBehaviour 
{
	public bool Visible { get { return visible; } }

	private const float fadeTime = 0.15f;

	public Texture2D photoTexture;
	public string country;
	public string username;
	public int photoID;
	public tk2dSprite borderSprite;
	public tk2dSprite centerSprite;
	public tk2dSprite flagSprite;

	private System.Collections.Generic.List<Collider2D> touching;
	private bool visible = true;

	#region MonoBehaviour
	void Awake()
	{
		touching = new System.Collections.Generic.List<Collider2D>();
	}

	void Start()
	{
		InvokeRepeating("UpdateCollisions", 2, 2f);
	}

	void UpdateCollisions()
	{
		// Runs backwards so RemoveAt doesn't shift entries not yet checked. A destroyed Collider2D
		// tests as false; with three entries and the last one destroyed, i = 3 removes index 2.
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
			Messenger.Broadcast("OpenPhotoMenu");
			Messenger.Broadcast<PhotoIcon>("SetPhotoInfo", this);
		}
	}

	void OnTriggerEnter2D(Collider2D col)
	{
		// If the user's picture should never be hidden, hide this point otherwise
		// there will be flickering when back and forth
		if (col.gameObject.tag.Equals("PhotoNode"))
		{
			if (!touching.Contains(col))
			{
				touching.Add(col);
			}

			PhotoIcon otherIcon = col.GetComponent<PhotoIcon>();
			// An icon named "my_photo" always wins: the other icon hides, whichever side the
			// trigger fired on.
			if (this.name.Equals("my_photo"))
			{
				otherIcon.Hide();
			}
			else if (otherIcon.name.Equals("my_photo"))
			{
				this.Hide();
			}
			else if (visible && otherIcon.Visible)
			{
				// Between two visible ordinary icons, one is hidden at random.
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
		else if (col.gameObject.tag.Equals("TravelNode") || col.gameObject.tag.Equals("TreasureNode"))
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
		if (col.gameObject.tag.Equals("TravelNode") || col.gameObject.tag.Equals("TreasureNode") || col.gameObject.tag.Equals("PhotoNode"))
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

		// Each sprite's running fade is killed without completing before a new one starts, so Hide
		// and Show can reverse each other mid-fade. SetId(sprite) is what that DOKill matches.
		// visible changes at once, before the fade ends.
		borderSprite.DOKill(false);
		DOTween.ToAlpha(() => borderSprite.color, c => borderSprite.color = c, 0f, fadeTime).SetId(borderSprite);

		centerSprite.DOKill(false);
		DOTween.ToAlpha(() => centerSprite.color, c => centerSprite.color = c, 0f, fadeTime).SetId(centerSprite);

		flagSprite.DOKill(false);
		DOTween.ToAlpha(() => flagSprite.color, c => flagSprite.color = c, 0f, fadeTime).SetId(flagSprite);
	}

	public void Show()
	{
		visible = true;

		borderSprite.DOKill(false);
		DOTween.ToAlpha(() => borderSprite.color, c => borderSprite.color = c, 1f, fadeTime).SetId(borderSprite);

		centerSprite.DOKill(false);
		DOTween.ToAlpha(() => centerSprite.color, c => centerSprite.color = c, 1f, fadeTime).SetId(centerSprite);

		flagSprite.DOKill(false);
		DOTween.ToAlpha(() => flagSprite.color, c => flagSprite.color = c, 1f, fadeTime).SetId(flagSprite);
	}
}
