/*
 * Extension method that returns a new texture in which each pixel's red, green and blue are
 * replaced by their weighted sum, with alpha unchanged. The default equal thirds turn (0.9, 0.6,
 * 0.3) into 0.6. The source texture is not modified.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
	static class TextureUtil
	{
		public static Texture2D GrayScale(this Texture2D texture, float r = (1.0f / 3.0f), float g = (1.0f / 3.0f), float b = (1.0f / 3.0f))
		{
			var grayTexture = new Texture2D(texture.width, texture.height);

			for (int i = 0; i < texture.width; ++i)
			{
				for (int j = 0; j < texture.height; ++j)
				{
					Color color = texture.GetPixel(i, j);

					var grayColor = r * color.r + g * color.g + b * color.b;
					color.b = color.g = color.r = grayColor;

					grayTexture.SetPixel(i, j, color);
				}
			}

			grayTexture.Apply();
			return grayTexture;
		}
	}
}
