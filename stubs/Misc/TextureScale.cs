// Stand-in for the Unify wiki's TextureScale: resizes a Texture2D in place with bilinear resampling.
using UnityEngine;

public static class TextureScale
{
	public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
	{
		int w = tex.width;
		int h = tex.height;
		Color[] src = new Color[w * h];
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
				src[y * w + x] = tex.GetPixel(x, y);

		tex.Resize(newWidth, newHeight);
		if (w == 0 || h == 0)
			return;
		// Steps of (w-1)/(newWidth-1) map edge to edge, while the wiki script divides by newWidth,
		// so its samples differ slightly.
		float ratioX = newWidth > 1 ? (float)(w - 1) / (newWidth - 1) : 0f;
		float ratioY = newHeight > 1 ? (float)(h - 1) / (newHeight - 1) : 0f;
		for (int y = 0; y < newHeight; y++)
		{
			float fy = y * ratioY;
			int y0 = (int)fy;
			int y1 = Mathf.Min(y0 + 1, h - 1);
			float ty = fy - y0;
			for (int x = 0; x < newWidth; x++)
			{
				float fx = x * ratioX;
				int x0 = (int)fx;
				int x1 = Mathf.Min(x0 + 1, w - 1);
				float tx = fx - x0;
				Color top = Color.Lerp(src[y0 * w + x0], src[y0 * w + x1], tx);
				Color bottom = Color.Lerp(src[y1 * w + x0], src[y1 * w + x1], tx);
				tex.SetPixel(x, y, Color.Lerp(top, bottom, ty));
			}
		}
		tex.Apply();
	}
}
