using UnityEngine;

/// <summary>
/// Resizes a readable texture in place.
/// </summary>
public static class Texture2DScaler
{
	/// <summary>
	/// Bilinear resampling to width x height; pixel centres of the new size are mapped onto the
	/// old one and the four nearest old pixels are blended.
	/// </summary>
	public static void Bilinear(Texture2D tex, int width, int height)
	{
		Color[] source = tex.GetPixels();
		int sourceWidth = tex.width;
		int sourceHeight = tex.height;
		var result = new Color[width * height];

		for (int y = 0; y < height; y++)
		{
			float sy = Mathf.Clamp((y + 0.5f) * sourceHeight / height - 0.5f, 0, sourceHeight - 1);
			int y0 = (int)sy;
			int y1 = Mathf.Min(y0 + 1, sourceHeight - 1);
			for (int x = 0; x < width; x++)
			{
				float sx = Mathf.Clamp((x + 0.5f) * sourceWidth / width - 0.5f, 0, sourceWidth - 1);
				int x0 = (int)sx;
				int x1 = Mathf.Min(x0 + 1, sourceWidth - 1);
				Color bottom = Color.Lerp(source[y0 * sourceWidth + x0], source[y0 * sourceWidth + x1], sx - x0);
				Color top = Color.Lerp(source[y1 * sourceWidth + x0], source[y1 * sourceWidth + x1], sx - x0);
				result[y * width + x] = Color.Lerp(bottom, top, sy - y0);
			}
		}

		tex.Reinitialize(width, height);
		tex.SetPixels(result);
		tex.Apply();
	}
}
