/*
 * Static helpers for capturing camera output into textures and editing their pixels. Each capture
 * method points a camera's targetTexture at a RenderTexture and renders. It then makes that
 * texture the active one, so ReadPixels copies it into a new Texture2D, and afterwards detaches
 * and destroys it. RenderProductImage instead renders one camera twice, on white and then on black
 * backgrounds, and passes both renders to a shader blit. The pixel tools work on Color32 arrays
 * from GetPixels32, which Unity orders row by row from the bottom-left, so a pixel's index is row
 * * width + column; BlendTexture, AlphaBlendColor and CropFromAlphaChannel all rely on that
 * layout.
 */
using UnityEngine;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.math;

namespace alsanex.ralleria.view.components.camera
{
	/// <summary>
	/// Camera screen shot controller.
	/// </summary>
	internal class CameraScreenShotController : MonoBehaviour 
	{
		/// <summary>
		/// Created on the first RenderProductImage call from the ProductImageBlit shader and reused
		/// by every later call; HideFlags.DontSave keeps it out of scene saving.
		/// </summary>
		private static Material _BlitMaterial = null;

		#region screenshot making

		/// <summary>
		/// Takes the screen shot from camera.
		/// </summary>
		/// <returns>
		/// The screen shot from camera.
		/// </returns>
		/// <param name='width'>
		/// Width.
		/// </param>
		/// <param name='height'>
		/// Height.
		/// </param>
		public static Texture2D TakeScreenShotFromCamera ( int width, int height, Camera fromCamera = null )
		{
			// set the target camera
			Camera targetCamera = ( fromCamera == null ) ? Camera.main : fromCamera;

			// create and asign the render texture
			RenderTexture rt = new RenderTexture( width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default );
			// While targetTexture is set, Render draws into rt instead of the screen.
			targetCamera.targetTexture = rt;
			targetCamera.Render();

			// use the render texture for the new texture
			RenderTexture.active = rt;
			// ReadPixels copies from whichever RenderTexture is active, so the active assignment
			// above must come first; it reads a width x height rectangle from the bottom-left
			// corner into the new texture at (0,0).
			Texture2D tex = new Texture2D( width, height, TextureFormat.ARGB32, false );
			tex.ReadPixels( new Rect(0,0,width,height), 0, 0 );
			// Apply uploads the CPU-side pixels to the GPU so the texture can be drawn.
			tex.Apply();

			// cleanup the render texture
			targetCamera.targetTexture = null;
			// targetTexture is set to null, not to whatever the camera had before the call, so
			// afterwards the camera renders to the screen.
			RenderTexture.active = null;
			Destroy( rt ); // releases memory

			return tex;
		}

		/// <summary>
		/// Turns every pixel that is exactly (0,255,0) into fully transparent white; near-green
		/// pixels keep their colour. A null texture is left alone.
		/// </summary>
		public static void RemoveGreenScreen ( ref Texture2D texture )
		{
			if ( texture == null )
			{
				return;
			}

			Color32[] pixels = texture.GetPixels32();

			// j is the array index of the first pixel of row i, so pixels[j + z] is column z of
			// that row.
			int j = 0;

			for ( int i = 0; i < texture.height; i++ )
			{
				for ( int z = 0; z < texture.width; z++ )
				{
					Color32 current = pixels[j + z];

					if ( current.r == 0 && current.g == 255 && current.b == 0 )
					{
						// Alpha 0 makes the pixel invisible wherever it is drawn with alpha
						// blending.
						pixels[j + z] = new Color32( 255, 255, 255, 0 );
					}
				}

				j += texture.width;
			}

			// Only the CPU-side copy changes here; the GPU copy updates once Apply is called on
			// the texture.
			texture.SetPixels32( pixels );
		}

        /// <summary>
        /// Renders aCamera at the size of aTargetTexture twice, with a white background and then a
        /// black one, and combines the two through the ProductImageBlit shader, which gets the
        /// white render as _WhiteTex and the black render as the blit source. A RenderTexture
        /// target receives the blit directly; a Texture2D is filled through a temporary
        /// RenderTexture and ReadPixels; any other texture type only logs a warning. The previously
        /// active RenderTexture and the camera's target are put back afterwards.
        /// </summary>
        public static void RenderProductImage(Camera aCamera, Texture aTargetTexture)
        {
            RenderTexture prevActive = RenderTexture.active;
            RenderTexture prevCameraRT = aCamera.targetTexture;

            // With a factor of 1 the renders match the target size, which the Texture2D branch
            // relies on when it reads aTargetTexture.width x height from the temporary render.
            int wideFactor = 1; 

            int renderWidth = wideFactor * aTargetTexture.width;
            int renderHeight = wideFactor * aTargetTexture.height;

            #region Render White

            RenderTexture tempRTWhite = RenderTexture.GetTemporary(renderWidth, renderHeight, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            aCamera.targetTexture = tempRTWhite;
            aCamera.backgroundColor = Color.white;
            // ResetAspect makes the camera take its aspect ratio from the new target texture
            // rather than from the screen.
            aCamera.ResetAspect();

            aCamera.Render();

            #endregion


            #region Render Black

            // Rendered with the same camera settings as the white pass except for the background
            // colour.
            RenderTexture tempRTBlack = RenderTexture.GetTemporary(renderWidth, renderHeight, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            aCamera.targetTexture = tempRTBlack;
            aCamera.backgroundColor = Color.black;

            aCamera.Render();

            #endregion


            #region Combine

            if (_BlitMaterial == null)
            {
                _BlitMaterial = new Material(Shader.Find("ProductImageBlit"));
                _BlitMaterial.hideFlags = HideFlags.DontSave;
            }

            _BlitMaterial.SetTexture("_WhiteTex", tempRTWhite);

            // The as-casts choose the branch from the runtime type of aTargetTexture.
            if (aTargetTexture as RenderTexture != null)
            {
                Graphics.Blit(tempRTBlack, aTargetTexture as RenderTexture, _BlitMaterial);
            }
            else if (aTargetTexture as Texture2D != null)
            {
                Texture2D t2 = aTargetTexture as Texture2D;
                RenderTexture tempRt = RenderTexture.GetTemporary(renderWidth, renderHeight, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
                Graphics.Blit(tempRTBlack, tempRt, _BlitMaterial);

                RenderTexture.active = tempRt;
                // Reads from tempRt, made active on the line before.
                t2.ReadPixels(new Rect(0.0f, 0.0f, aTargetTexture.width, aTargetTexture.height), 0, 0);
                t2.Apply();

                // Temporary textures come from Unity's pool and are handed back with
                // ReleaseTemporary rather than destroyed.
                RenderTexture.ReleaseTemporary(tempRt);
            }
            else
            {
                Logger.LogWarning("RenderProductImageCommand: Unsupported target texture " + aTargetTexture);
            }

            #endregion


            aCamera.targetTexture = prevCameraRT;
            // Graphics.Blit changes the active RenderTexture, so the one active before the call is
            // restored here.
            RenderTexture.active = prevActive;

            RenderTexture.ReleaseTemporary(tempRTBlack);
            RenderTexture.ReleaseTemporary(tempRTWhite);
        }


		/// <summary>
		/// Adds the bike and application logos to screenshot.
		/// </summary>
		/// <param name='tex'>
		/// Tex.
		/// </param>
		public static void AddBikeAndApplicationLogosToScreenshot ( ref Texture2D tex, string bikeLogoPath, string applicationLogoPath,
		                                                            string appleLogoPath, string androidLogoPath )
		{
			// Draws up to four logos onto tex: the application logo at the bottom-left, the bike
			// logo at the top-right, the Apple store logo at the bottom-right and the Android
			// store logo to the left of it. Each logo is scaled against a 2048-pixel-wide
			// reference, so its width becomes logo.width / 2048 * tex.width and its aspect ratio
			// is kept. A logo whose path loads nothing is skipped.
			const int PADDING_X = 30;
			const int PADDING_Y = 30;
			const int PADDING_BETWEEN_X = 30;
			// Being a float, it makes logo.width / TARGET_WIDTH below a float division; integer
			// division would give 0 for any logo narrower than 2048.
			const float TARGET_WIDTH = 2048;

			if ( tex == null )
			{
				return;
			}

			// Resources.Load returns null when no Texture2D exists at a path, and the matching
			// block below is then skipped.
			Texture2D appLogo = Resources.Load<Texture2D>( applicationLogoPath );
			Texture2D bikeLogo = Resources.Load<Texture2D>( bikeLogoPath );
			Texture2D appleLogo = Resources.Load<Texture2D>( appleLogoPath );
			Texture2D androidLogo = Resources.Load<Texture2D>( androidLogoPath );

			Texture2D resizedLogoApp = null;
			Texture2D resizedBikeLogo = null;
			Texture2D resizedAppleLogo = null;
			Texture2D resizedAndroidLogo = null;

			// add the application logo
			if ( appLogo != null )
			{
				// resize texture
				float appLogoRatio = (float) appLogo.height / (float) appLogo.width;
				// Example: a 400x100 logo on a 1024-wide screenshot gives maxWidth = floor(400 /
				// 2048 * 1024) = 200 and maxHeight = floor(200 * 0.25) = 50.
				int maxWidth = Mathf.FloorToInt( appLogo.width / TARGET_WIDTH * tex.width );
				int maxHeight = Mathf.FloorToInt( maxWidth * appLogoRatio );
				
				// The logo is copied into a fresh ARGB32 texture first, so TextureScale.Bilinear
				// resizes the copy and not the loaded asset; the copy is destroyed at the end.
				resizedLogoApp = new Texture2D( appLogo.width, appLogo.height, TextureFormat.ARGB32, false );
				resizedLogoApp.SetPixels32( appLogo.GetPixels32() );
				resizedLogoApp.Apply();
				
				TextureScale.Bilinear( resizedLogoApp, maxWidth, maxHeight );

				// Offsets count from the bottom-left pixel, so (30, 30) places the logo 30 pixels
				// in from the left and bottom edges.
				BlendTexture( resizedLogoApp, ref tex, PADDING_X, PADDING_Y );
			}

			// add bike logo
			if ( bikeLogo != null )
			{
				// resize texture
				float bikeLogoRatio = (float) bikeLogo.height / (float) bikeLogo.width;
				int maxWidth = Mathf.FloorToInt( bikeLogo.width / TARGET_WIDTH * tex.width );
				int maxHeight = Mathf.FloorToInt( maxWidth * bikeLogoRatio );
				
				resizedBikeLogo = new Texture2D( bikeLogo.width, bikeLogo.height, TextureFormat.ARGB32, false );
				resizedBikeLogo.SetPixels32( bikeLogo.GetPixels32() );
				resizedBikeLogo.Apply();
				
				TextureScale.Bilinear( resizedBikeLogo, maxWidth, maxHeight );

				// The logo's scaled size is subtracted so its right and top edges end 30 pixels
				// inside those edges of tex.
				BlendTexture( resizedBikeLogo, ref tex, tex.width - resizedBikeLogo.width - PADDING_X,
				             tex.height - resizedBikeLogo.height - PADDING_Y );
			}

			// add apple store logo
			if ( appleLogo != null )
			{
				// resize texture
				float logoRatio = (float) appleLogo.height / (float) appleLogo.width;
				int maxWidth = Mathf.FloorToInt( appleLogo.width / TARGET_WIDTH * tex.width );
				int maxHeight = Mathf.FloorToInt( maxWidth * logoRatio );

				resizedAppleLogo = new Texture2D( appleLogo.width, appleLogo.height, TextureFormat.ARGB32, false );
				resizedAppleLogo.SetPixels32( appleLogo.GetPixels32() );
				resizedAppleLogo.Apply();
				
				TextureScale.Bilinear( resizedAppleLogo, maxWidth, maxHeight );
				
				BlendTexture( resizedAppleLogo, ref tex, tex.width - resizedAppleLogo.width - PADDING_X, PADDING_Y );
			}

			// add android store logo
			if ( androidLogo != null )
			{
				// resize texture
				float logoRatio = (float) androidLogo.height / (float) androidLogo.width;
				int maxWidth = Mathf.FloorToInt( androidLogo.width / TARGET_WIDTH * tex.width );
				int maxHeight = Mathf.FloorToInt( maxWidth * logoRatio );
				
				resizedAndroidLogo = new Texture2D( androidLogo.width, androidLogo.height, TextureFormat.ARGB32, false );
				resizedAndroidLogo.SetPixels32( androidLogo.GetPixels32() );
				resizedAndroidLogo.Apply();
				
				TextureScale.Bilinear( resizedAndroidLogo, maxWidth, maxHeight );
				
				// Placed left of the Apple logo with 30 pixels between them. Example: tex 1024
				// wide, Apple logo 100 wide, Android logo 120 wide gives x = 1024 - 100 - 30 - 120
				// - 30 = 744. Without an Apple logo its width counts as 0.
				BlendTexture( resizedAndroidLogo, ref tex, tex.width - ( resizedAppleLogo != null ? resizedAppleLogo.width : 0 ) - PADDING_X
				             - resizedAndroidLogo.width - PADDING_BETWEEN_X, PADDING_Y );
			}

			// clean up
			if ( resizedLogoApp != null )
			{
				// Only the scaled copies made in this method are destroyed; the loaded assets are
				// released by Resources.UnloadAsset below.
				Destroy( resizedLogoApp );
			}

			if ( resizedBikeLogo != null )
			{
				Destroy( resizedBikeLogo );
			}

			if ( resizedAppleLogo != null )
			{
				Destroy( resizedAppleLogo );
			}

			if ( resizedAndroidLogo != null )
			{
				Destroy( resizedAndroidLogo );
			}

			// unload assets
			Resources.UnloadAsset( appLogo );
			Resources.UnloadAsset( bikeLogo );
			Resources.UnloadAsset( appleLogo );
			Resources.UnloadAsset( androidLogo );
		}

		/// <summary>
		/// Blends the src texture into dest texture at the given position.
		/// </summary>
		/// <param name='src'>
		/// Texture 2D: Source.
		/// </param>
		/// <param name='dest'>
		/// Texture 2D: Destination.
		/// </param>
		/// <param name='x'>
		/// The x coordinate.
		/// </param>
		/// <param name='y'>
		/// The y coordinate.
		/// </param>
		private static void BlendTexture ( Texture2D src, ref Texture2D dest, int x, int y )
		{
			// Draws src over dest with src's bottom-left pixel at (x, y) of dest, mixing by src's
			// alpha, then uploads dest with Apply.
			Color32[] srcPixels = src.GetPixels32();
			Color32[] destPixels = dest.GetPixels32();
			
			int indexSrc = 0;
			// indexDest starts at pixel (x, y); adding dest.width per row moves up one row while
			// indexSrc moves by src.width. Example: x = 30, y = 30 on a 1024-wide dest starts at
			// 30 * 1024 + 30 = 30750.
			int indexDest = ( y * dest.width ) + x;
			
			for ( int i = 0; i < src.height; i++ )
			{
				for ( int j = 0; j < src.width; j++ )
				{
					// The logo pixel is the second argument, whose alpha weights it against the
					// screenshot pixel already there.
					destPixels[indexDest + j] = AlphaBlendColor( destPixels[indexDest + j], srcPixels[indexSrc + j] );
				}
				
				indexSrc += src.width;
				indexDest += dest.width;
			}
			
			dest.SetPixels32( destPixels );
			dest.Apply();
		}
		
		/// <summary>
		/// Alphas the blend color.
		/// </summary>
		/// <returns>
		/// The blend color.
		/// </returns>
		/// <param name='src'>
		/// Source.
		/// </param>
		/// <param name='current'>
		/// Current.
		/// </param>
		private static Color32 AlphaBlendColor ( Color32 src, Color32 current )
		{
			// Returns current * a + src * (1 - a) for each colour channel, each ending in the
			// channel it came from, where a is current's alpha scaled to 0..1. Example: current
			// red 200 with alpha 128 over src red 0 gives 200 * 128 / 255 ≈ 100.4, stored as 100.
			Color32 output = new Color32();
			
			float srcB = (float) src.r / 255.0f;
			float srcG = (float) src.g / 255.0f;
			float srcR = (float) src.b / 255.0f;
			
			float currentB = (float) current.r / 255.0f;
			float currentG = (float) current.g / 255.0f;
			float currentR = (float) current.b / 255.0f;
			float currentA = (float) current.a / 255.0f;
			
			float tmpB = ( currentB * currentA ) + ( 1.0f - currentA ) * srcB;
			float tmpG = ( currentG * currentA ) + ( 1.0f - currentA ) * srcG;
			float tmpR = ( currentR * currentA ) + ( 1.0f - currentA ) * srcR;
			
			// RoundToInt then Clamp to 0..255 keeps Convert.ToByte from throwing on values just
			// outside the byte range.
			output.r = System.Convert.ToByte( Mathf.Clamp( Mathf.RoundToInt( ( tmpB * 255.0f ) ), 0, 255 ) );
			output.g = System.Convert.ToByte( Mathf.Clamp( Mathf.RoundToInt( ( tmpG * 255.0f ) ), 0, 255 ) );
			output.b = System.Convert.ToByte( Mathf.Clamp( Mathf.RoundToInt( ( tmpR * 255.0f ) ), 0, 255 ) );
			// The result is opaque whatever the alpha of either input.
			output.a = 255;
			
			return output;
		}


		/// <summary>
		/// Takes the screen shot for sharing.
		/// </summary>
		/// <returns>
		/// The screen shot for sharing.
		/// </returns>
		/// <param name='width'>
		/// Width.
		/// </param>
		/// <param name='height'>
		/// Height.
		/// </param>
		public static Texture2D TakeScreenShotForSharing ( int width, int height, Camera fromCamera = null )
		{
			// set the target camera
			Camera targetCamera = ( fromCamera == null ) ? Camera.main : fromCamera;
			
			// create and asign the render texture
			RenderTexture rt = new RenderTexture( width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default );
			targetCamera.targetTexture = rt;
			targetCamera.Render();
			
			// use the render texture for the new texture
			RenderTexture.active = rt;
			// RGB24 has no alpha channel, so unlike TakeScreenShotFromCamera the copy is fully
			// opaque.
			Texture2D tex = new Texture2D( width, height, TextureFormat.RGB24, false );
			tex.ReadPixels( new Rect(0,0,width,height), 0, 0 );
			tex.Apply();
			
			// cleanup the render texture
			targetCamera.targetTexture = null;
			RenderTexture.active = null;
			Destroy( rt ); // releases memory
			
			return tex;
		}


		/// <summary>
		/// Takes the screenshot from all cameras.
		/// </summary>
		/// <returns>
		/// The screenshot from all cameras.
		/// </returns>
		/// <param name='width'>
		/// Width.
		/// </param>
		/// <param name='height'>
		/// Height.
		/// </param>
		public static Texture2D TakeScreenshotFromAllCameras ( int width, int height )
		{
			Texture2D tex = new Texture2D( width, height, TextureFormat.ARGB32, false );
			RenderTexture rt = new RenderTexture( width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default );

			// Each enabled camera renders in turn into the same rt, in the order Camera.allCameras
			// lists them; each camera's clear flags decide what it keeps of earlier renders, and
			// its own target is put back right after.
			foreach ( Camera camera in Camera.allCameras )
			{
				RenderTexture prevTargetTexture = camera.targetTexture;
				camera.targetTexture = rt;
				camera.Render();
				camera.targetTexture = prevTargetTexture;
			}

			RenderTexture.active = rt;
			tex.ReadPixels( new Rect(0,0,width,height), 0, 0 );
			// Apply(false) skips recomputing mipmaps; the texture was created without them.
			tex.Apply( false );
			RenderTexture.active = null;
			Destroy( rt ); // releases memory

			return tex;
		}

		#endregion


		#region write texture to png

		/// <summary>
		/// Saves the texture 2 D to file.
		/// </summary>
		/// <param name='texture'>
		/// Texture.
		/// </param>
		/// <param name='filePath'>
		/// File path.
		/// </param>
		public static void SaveTexture2DToFile ( Texture2D texture, string filePath = "" )
		{
			// An empty filePath falls back to a file in Application.temporaryCachePath named from
			// the local time as yyyy-MM-dd_HH-mm-ss, so two saves in the same second get the same
			// name and WriteAllBytes replaces the earlier file.
			string theFilePath = filePath;
			
			if ( theFilePath.Length == 0 )
			{
				theFilePath = string.Format( "{0}/screenshot_{1}.png", Application.temporaryCachePath, System.DateTime.Now.ToString( "yyyy-MM-dd_HH-mm-ss" ) );
			}
			
			byte[] png = texture.EncodeToPNG();
			System.IO.File.WriteAllBytes( theFilePath, png );
			
			Logger.Log( "Wrote screenshot file \" " + theFilePath + "\"" );
		}

		#endregion


        /// <summary>
        /// Will look for an area in the alpha channel in the texture.
        /// </summary>
        /// <param name="tex">Tex.</param>
        /// <param name="position">Position.</param>
        /// <param name="size">Size.</param>
        public static bool CropFromAlphaChannel(ref Texture2D tex, ref Vector2 position, ref Vector2 size, float inset = 0f)
        {
            // Finds the bounding box of all pixels with alpha above 0, grows it on each side by
            // inset (a fraction of the texture size) and clips it; tex itself is only read.
            // Returns whether any such pixel exists. With a null tex, position and size both
            // become zero.
            Vector2 _resultSize = Vector2.zero;
            Vector2 _resultPosition = Vector2.zero;
            bool _found = false;

            if (tex != null)
            {
                int _insetX = Mathf.FloorToInt(((float) tex.width) * inset);
                int _insetY = Mathf.FloorToInt(((float) tex.height) * inset);

                // The box starts as the single centre pixel, so the result always contains the
                // centre even when every opaque pixel lies to one side, and with no opaque pixel
                // it stays there with zero size before the inset.
                int _minX = Mathf.RoundToInt(((float) tex.width) * 0.5f); // center
                int _maxX = Mathf.RoundToInt(((float) tex.width) * 0.5f); // center
                int _minY = Mathf.RoundToInt(((float) tex.height) * 0.5f); // center
                int _maxY = Mathf.RoundToInt(((float) tex.height) * 0.5f); // center

                Color32[] _pixels = tex.GetPixels32();

                #region Find Non Alpha Areas
                // go through the final texture and find the biggest non alpha square around the bike
                int _j = 0;
                for (int _h = 0; _h < tex.height; _h++)
                {
                    for (int _w = 0; _w < tex.width; _w++)
                    {
                        Color32 _current = _pixels[_j + _w];

                        if (_current.a > 0)
                        {
                            // we found a pixel that belongs to the bike
                            // determine its position to see how the texture should be resized
                            if (_w < _minX)
                            {
                                _minX = _w;
                            }

                            if (_w > _maxX)
                            {
                                _maxX = _w;
                            }

                            if (_h < _minY)
                            {
                                _minY = _h;
                            }

                            if (_h > _maxY)
                            {
                                _maxY = _h;
                            }

                            _found = true;
                        }
                    }

                    _j += tex.width;
                }
                #endregion

                // Size is max minus min, one less than the pixel span. Example on a 100x100
                // texture with opaque pixels at x 20..40, y 30..70: minX 20, maxX 50 (the centre),
                // minY 30, maxY 70, giving position (20, 30) and size (30, 40).
                _resultSize = new Vector2(_maxX - _minX, _maxY - _minY);
                _resultPosition = new Vector2(_minX, _minY);

                #region Inset
                // apply inset, but make sure texture dimensions do not grow larger than the whole texture
                _resultPosition.x -= _insetX;
                _resultPosition.y -= _insetY;

                // Continuing the example with inset 0.1: insetX = insetY = 10, so position becomes
                // (10, 20) and size (50, 60).
                _resultSize.x += (_insetX * 2);
                _resultSize.y += (_insetY * 2);

                if (_resultPosition.x < 0f)
                {
                    // A negative position is moved to 0 and the overhang is taken off the size, so
                    // the box starts inside the left or bottom edge.
                    _resultSize.x += _resultPosition.x;
                    _resultPosition.x = 0f;
                }

                if (_resultPosition.y < 0f)
                {
                    _resultSize.y += _resultPosition.y;
                    _resultPosition.y = 0f;
                }

                // Size is capped at the texture dimensions; position is not rechecked here.
                if (_resultSize.x > tex.width)
                {
                    _resultSize.x = tex.width;
                }

                if (_resultSize.y > tex.height)
                {
                    _resultSize.y = tex.height;
                }
                #endregion
            }

            // return the values
            position = _resultPosition;
            size = _resultSize;
            return _found;
        }
	}
}
