namespace alsanex.ralleria.utilities.view
{
	using System;
	using UnityEngine;
	
	/// <summary>
	/// Scales the interface relative to a design screen of 2048 by 1536 at 264 DPI.
	/// </summary>
	public static class DPIUtility
	{
		// Design settings
		public const float DESIGN_DPI = 264f;
		public const float DESIGN_WIDTH = 2048f;
		public const float DESIGN_HEIGHT = 1536f;
		public const float DESIGN_MIN_HEIGHT = 640f;
		
		private static float _Dpi = 0;

		public enum SCALING
		{
			NOSCALE = 0,
			SCALE_FIT,
			SCALE_FIT_ONLY_SMALLER,
			SCALE_FILL,
			SCALE_FILL_ONLY_LARGER
		};
		
		/// <summary>
		/// Gets the DPI.
		/// </summary>
		/// <value>The DPI.</value>
		public static float Dpi
		{
			get
			{
				// Screen.dpi can report 0; the design DPI is used then, and the value is cached
				// after the first read.
				if (_Dpi == 0f)
				{
					_Dpi = Screen.dpi;
					if (_Dpi == 0f)
					{
						_Dpi = DESIGN_DPI;
					}
				}
				return _Dpi;
			}
		}

		/// <summary>
		/// Gets the UIScale.
		/// </summary>
		/// <value>The UI scale.</value>
		public static float UIScale
		{
			get
			{
				// fixed scale in the editor
				if ( Application.isEditor ) return 0.5f;
				
				float dpi 		= Dpi;
				float height 	= Screen.height;
				
				// Small high-density screens, at most 640 pixels tall and 300 DPI or more, get a
				// fixed 0.7.
				if (height <= DESIGN_MIN_HEIGHT && dpi >= 300f)
				{
					return 0.7f;
				}
				
				// Example: 1536 px at 264 DPI is about 5.82 inches, so scale is 0.5 * (1 + 1) * 1
				// = 1.0; it is capped at height / 640 and rounded to one decimal.
				float inch = Screen.height / dpi;
				float scale = 0.5f * (1 + inch / 5.818182f) * (dpi / DESIGN_DPI);
				scale = Mathf.Min(scale, (float)Screen.height / DESIGN_MIN_HEIGHT);
				return Mathf.Round(10 * scale) / 10f;
			}
		}

		public static Rect GetScaledRect(Rect aRect)
		{
			var scale = UIScale;
			
			return new Rect (aRect.x * scale,
			                 aRect.y * scale,
			                 aRect.width * scale,
			                 aRect.height * scale);
		}

		/// <summary>
		/// Calculates the scale for given parameters.
		/// </summary>
		/// <returns>The scale.</returns>
		/// <param name="aObjectWidth">Object width.</param>
		/// <param name="aObjectHeight">Object height.</param>
		/// <param name="aTargetWidth">Target width.</param>
		/// <param name="aTargetHeight">Target height.</param>
		/// <param name="aScaleStyle">Scale style.</param>
		public static float CalculateScaleFor(   float aObjectWidth, 
		                                         float aObjectHeight,
		                                         float aTargetWidth, 
		                                         float aTargetHeight,
		                                         SCALING aScaleStyle )
		{
			// Sizes of zero give infinite or NaN ratios; the ONLY variants clamp the result to at
			// most or at least 1.
			float ret = 1f;
			
			switch	(aScaleStyle)
			{
				case SCALING.NOSCALE:
					ret = 1f;
					break;
				
				case SCALING.SCALE_FIT:
					ret = Math.Min (aTargetWidth / aObjectWidth, aTargetHeight / aObjectHeight);
					break;
				
				case SCALING.SCALE_FIT_ONLY_SMALLER:
					ret = Math.Min (aTargetWidth / aObjectWidth, aTargetHeight / aObjectHeight);
					ret = Math.Min (1f, ret);
					break;
				
				case SCALING.SCALE_FILL:
					ret = Math.Max (aTargetWidth / aObjectWidth, aTargetHeight / aObjectHeight);
					break;
				
				case SCALING.SCALE_FILL_ONLY_LARGER:
					ret = Math.Max (aTargetWidth / aObjectWidth, aTargetHeight / aObjectHeight);
					ret = Math.Max (1f, ret);
					break;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Whether the specified screen rate requires bigger buttons for bike name edit popup.
		/// </summary>
		public static bool IsBigScreenForBikeNameEdit
		{
			get
			{
				float dpi 		= Dpi;
				// True when the screen is more than 5 inches tall.
				float height 	= (float)(Screen.height / dpi);
				
				if (height > 5)
				{
					return true;
				}
				
				return false;
			}
		}
	}
}
