/*
 * Sets one alpha value on every sprite in the assigned array.
 */
using UnityEngine;

public class SpriteFader : MonoBehaviour
{
	public UISprite[] sprites;

	public void SetAlpha(float alpha)
	{
		foreach(var sprite in sprites)
			sprite.alpha = alpha;
	}
}
