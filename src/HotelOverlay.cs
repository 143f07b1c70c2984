/*
 * The renderer is off from Start onwards; OnOpen tints the tiled sprite at 0.8 alpha and shows it.
 */
using UnityEngine;

public class HotelOverlay : MonoBehaviour
{
	public tk2dTiledSprite sprite;

	private void Start()
	{
		OnClose();
	}

	private void OnOpen()
	{
		sprite.color = new Color(0.0196f, 0.345f, 0.588f, 0.8f);
		GetComponent<Renderer>().enabled = true;
	}

	private void OnClose()
	{
		GetComponent<Renderer>().enabled = false;
	}
}
