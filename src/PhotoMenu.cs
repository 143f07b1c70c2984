/*
 * Fills the photo menu for the icon sent through "SetPhotoInfo". It picks a flag sprite from the
 * country name, then shows the icon's cached texture, or downloads, decodes and caches it first.
 * "SetDailyPhotoInfo" shows a given texture without a flag and opens the menu itself.
 */
using UnityEngine;
using NORBERIO.Network;
using System;

public class PhotoMenu : MonoBehaviour 
{
	public UITexture photoTexture;
	public tk2dSprite flag;
	public GameObject loading;

	private int currentPhotoID;
	private string username;

	#region MonoBehaviour
	void Awake()
	{
		Messenger.AddListener<PhotoIcon>("SetPhotoInfo", SetPhotoInfo);
		Messenger.AddListener<UITexture>("SetDailyPhotoInfo", SetDailyPhotoInfo);
		Messenger.AddListener("ClosedPhotoMenu", Close);
	}

	void Close() 
	{
		loading.SetActive(false);
	}
	#endregion

	public void SetPhotoInfo(PhotoIcon photoIcon)
	{
		// Lill hack to correct bad country name
		int flagIndex = flag.GetSpriteIdByName(photoIcon.country.Replace(" ", string.Empty).ToLower() + "_flag");
		// The lookup name is lowercased with spaces removed, so "New Zealand" gives
		// "newzealand_flag". An index of 0 counts as not found unless the country is Australia.
		// Two long names then get fixed sprites, and any other country gets the hotel icon.
		if (flagIndex == 0 && !photoIcon.country.Equals("Australia"))
		{
			if (photoIcon.country.Equals("United States"))
			{
				flag.spriteId = flag.GetSpriteIdByName("usa_flag");
			}
			else if (photoIcon.country.Equals("United Kingdom"))
			{
				flag.spriteId = flag.GetSpriteIdByName("uk_flag");
			}
			else 
			{
				flag.spriteId = flag.GetSpriteIdByName("Icon_hotel");
			}
		}
		else 
		{
			flag.spriteId = flagIndex;
		}

		if (photoIcon.photoTexture == null)
		{
			// Checked again when the download finishes. A response that arrives after another icon
			// was opened is cached on its own icon but not displayed.
			currentPhotoID = photoIcon.photoID;
			username = photoIcon.username;
			loading.SetActive(true);
			flag.gameObject.SetActive(false);
			photoTexture.mainTexture = null; 

			// Download image from the server
			LGServerCommunication.Instance.GetPhoto(photoIcon.photoID, getPhotoResponse => {
				if (getPhotoResponse.Success)
				{
					loading.SetActive(false);
					flag.gameObject.SetActive(true);

					// The response carries the image as base64. LoadImage replaces the 1x1
					// placeholder with the decoded image at its own size.
					byte[] decodedPic = Convert.FromBase64String((string) getPhotoResponse.Object["data"]);

					Texture2D decodedTex2D = new Texture2D(1, 1);
					decodedTex2D.LoadImage(decodedPic);

					// Save it for future use 
					photoIcon.photoTexture = decodedTex2D;

					if (currentPhotoID == photoIcon.photoID)
					{
						photoTexture.mainTexture = decodedTex2D;
					}
				}
			});
		}
		else 
		{
			// Load texture from existing photo
			currentPhotoID = photoIcon.photoID;
			photoTexture.mainTexture = photoIcon.photoTexture;
		}
	}

	void SetDailyPhotoInfo(UITexture photo)
	{
		photoTexture.mainTexture = photo.mainTexture;
		flag.gameObject.SetActive(false); 

		Messenger.Broadcast("OpenPhotoMenu");
	}
}
