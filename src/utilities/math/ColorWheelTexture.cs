/*
 * Draws a ring of equal colored sectors into a square texture and returns it as a centered sprite.
 * Pixels outside the outer radius or inside the inner one are transparent. Alpha fades over the
 * outer and inner 5% of the ring width.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace alsanex.ralleria.utilities.math
{
	public class ColorWheelTexture
	{
		public static Sprite CreateColorsTexture(List<Color32> aColors, int aTexSize, float aInnerRadius = 0.2f)
		{
			// create new texture
			var lColorWheelTex = new Texture2D (aTexSize, aTexSize, TextureFormat.ARGB32, false);
			
			// create color wheel
			Vector2 lCenter = new Vector2 (aTexSize * 0.5f, aTexSize * 0.5f);
			float lRadius = aTexSize * 0.5f;
			// aInnerRadius is a fraction of the outer radius; with the default 0.2 and size 256 it
			// gives 128 * 0.2 = 25.6 pixels.
			float lInnerRadius = lRadius * aInnerRadius;
			float lSectorAngle = 360f / aColors.Count;
			float lHalfSectorAngle = lSectorAngle * 0.5f;
			Vector2 lTempPixelPos = new Vector2 ();
			// Row-major buffer starting at the texture's bottom row. lP is the start index of the
			// current row and grows by aTexSize per row.
			Color32[] lPixelColors = new Color32[aTexSize * aTexSize];
			int lP = 0;
			
			for (int y = 0; y < aTexSize; ++y)
			{
				for (int x = 0; x < aTexSize; ++x)
				{
					lTempPixelPos.x = x;
					lTempPixelPos.y = y;
					Vector2 lPointVec = lTempPixelPos - lCenter; 
					
					if (lPointVec.magnitude > lRadius || lPointVec.magnitude < lInnerRadius)
					{
						// outside or inside
						lPixelColors[lP + x] = new Color32(0x00, 0x00, 0x00, 0x00);
						continue;
					} //if
					
					// Atan2(x, y) measures the angle clockwise from the +y direction, so 0 degrees
					// points up and 90 points right.
					float lAngle = Mathf.Atan2(lPointVec.x, lPointVec.y) * Mathf.Rad2Deg;
					if (lAngle < 0) // for inside-out quadrant I and II
						lAngle += 360;
					// The half-sector shift centers sector 0 on the up direction. With 4 colors, a
					// pixel straight up has angle 0 + 45 = 45, which gives index 0. A pixel
					// straight right has 90 + 45 = 135, which gives index 1.
					lAngle = (lAngle + lHalfSectorAngle) % 360;
		
					int lColorIdx = Mathf.FloorToInt(lAngle / lSectorAngle); // here sur sector angle lined up with the first sector 
					
					Color32 lBlockColor = new Color32();
					lBlockColor = aColors[lColorIdx];
					// The color list's own alpha is replaced by the edge fade.
					lBlockColor.a = SmoothAlpha(lPointVec.magnitude, lInnerRadius, lRadius);
					
					lPixelColors[lP + x] = lBlockColor;
				} //for each column 
				lP += aTexSize;
			} //for each row
			lColorWheelTex.SetPixels32 (lPixelColors);
			
			// No mipmaps are recalculated, and the CPU copy is released, so the texture can't be
			// read back or edited afterwards.
			lColorWheelTex.Apply (false, true);
			
			return Sprite.Create(lColorWheelTex, new Rect(0, 0, aTexSize, aTexSize), new Vector2(0.5f, 0.5f));
		} //create color wheel function
		
		private static byte SmoothAlpha(float distance, float inner_radius, float outer_radius)
		{
			int lAlpha = 255;
			// The fade band is 5% of the ring width. With inner 20 and outer 100 it is 4. A
			// distance of 22 gives 2/4 of 255, which rounds to 128, and a distance of 98 gives 255
			// - 128 = 127.
			float lDelta = (outer_radius - inner_radius)*0.05f;
			if (distance < inner_radius + lDelta)
			{
				lAlpha = Convert.ToInt32((distance - inner_radius)/(lDelta)*255);
			}
			
			if (distance > outer_radius - lDelta)
			{
				lAlpha = 255 - Convert.ToInt32((distance - (outer_radius-lDelta))/(lDelta)*255);
			}
			
			// Callers only pass distances between the two radii, so lAlpha stays in 0..255 here.
			return Convert.ToByte(lAlpha);
		}
	}
}
