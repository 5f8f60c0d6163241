using UnityEngine;

namespace alsanex.ralleria.utilities.math
{
	/// <summary>
	/// Resizes textures in place.
	/// </summary>
	public static class TextureScale
	{
		/// <summary>
		/// Resizes aTexture to aWidth by aHeight pixels, each new pixel blended from the four
		/// source pixels around its centre, and applies the result.
		/// </summary>
		public static void Bilinear(Texture2D aTexture, int aWidth, int aHeight)
		{
			int theSourceWidth = aTexture.width;
			int theSourceHeight = aTexture.height;
			if(aWidth <= 0 || aHeight <= 0 || theSourceWidth <= 0 || theSourceHeight <= 0)
			{
				return;
			}

			Color32[] theSource = aTexture.GetPixels32();
			Color32[] theResult = new Color32[aWidth * aHeight];
			float theRatioX = (float)theSourceWidth / aWidth;
			float theRatioY = (float)theSourceHeight / aHeight;

			for(int y = 0; y < aHeight; y++)
			{
				// Pixel centres are matched, so the source position of target pixel y is
				// (y + 0.5) * ratio - 0.5, clamped to the source.
				float theY = Mathf.Clamp((y + 0.5f) * theRatioY - 0.5f, 0f, theSourceHeight - 1);
				int theY0 = (int)theY;
				int theY1 = Mathf.Min(theY0 + 1, theSourceHeight - 1);
				float theFractionY = theY - theY0;

				for(int x = 0; x < aWidth; x++)
				{
					float theX = Mathf.Clamp((x + 0.5f) * theRatioX - 0.5f, 0f, theSourceWidth - 1);
					int theX0 = (int)theX;
					int theX1 = Mathf.Min(theX0 + 1, theSourceWidth - 1);
					float theFractionX = theX - theX0;

					Color32 theBottom = Blend(theSource[theY0 * theSourceWidth + theX0], theSource[theY0 * theSourceWidth + theX1], theFractionX);
					Color32 theTop = Blend(theSource[theY1 * theSourceWidth + theX0], theSource[theY1 * theSourceWidth + theX1], theFractionX);
					theResult[y * aWidth + x] = Blend(theBottom, theTop, theFractionY);
				}
			}

			aTexture.Resize(aWidth, aHeight);
			aTexture.SetPixels32(theResult);
			aTexture.Apply();
		}

		private static Color32 Blend(Color32 aFrom, Color32 aTo, float aAmount)
		{
			return new Color32(BlendByte(aFrom.r, aTo.r, aAmount), BlendByte(aFrom.g, aTo.g, aAmount),
				BlendByte(aFrom.b, aTo.b, aAmount), BlendByte(aFrom.a, aTo.a, aAmount));
		}

		private static byte BlendByte(byte aFrom, byte aTo, float aAmount)
		{
			return (byte)(aFrom + (aTo - aFrom) * aAmount + 0.5f);
		}
	}
}
