/*
 * Drives a studio rig that photographs the current bike model for one slot. Start takes the model
 * from ModelLoaderProxy and parents it under the studio camera. Run(slotIndex) then starts a state
 * machine: Update switches RUNNING to TAKING_SCREENSHOT, LateUpdate starts one capture coroutine,
 * and the coroutine waits for the end of the frame, renders through
 * CameraScreenShotController.RenderProductImage, saves through UserProfileProxy and sets RUNNING
 * again. The compare shot comes first, then the product shot; once both flags are set, CLOSING
 * returns or destroys the model, and CLOSED fires OnAllScreenshotsCompleted and destroys the rig.
 */
using UnityEngine;
using System.Collections;
using alsanex.ralleria.application;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.logging;

namespace alsanex.ralleria.view.components.camera
{
	/// <summary>
	/// Camera studio controller.
	/// </summary>
	internal class CameraStudioController : MonoBehaviour 
	{
		#region public variables

		/// <summary>
		/// Read in Awake to size _bikeRefPoints, so a value set after Awake does not change which
		/// reference points are found.
		/// </summary>
		public int ReferencePointCount = 8;
		/// <summary>
		/// Scales the screen size for both captures; at 1920x1080 with 0.5 each render is 960x540.
		/// </summary>
		public float screenshotMultplier = 0.5f;

		/// <summary>
		/// Invoked once from Update in the CLOSED state, after the state is back to IDLE and before
		/// the rig is destroyed.
		/// </summary>
		public OnAllScreenshotsCompletedType OnAllScreenshotsCompleted;

		public bool destroyModelOnClose;
		
		#endregion



		#region interface

		/// <summary>
		/// The OnAllScreenshotsCompletedType.
		/// </summary>
		public delegate void OnAllScreenshotsCompletedType ();

		#endregion



		#region private enums

		/// <summary>
		/// States.
		/// </summary>
		private enum STATES
		{
			IDLE,
			RUNNING,
			TAKING_SCREENSHOT,
			TAKING_COMPARE_SCREENSHOT,
			WAIT_FOR_SCREENSHOT,
			CLOSING,
			CLOSED,
		}

		#endregion



		#region private variables

		/// <summary>
		/// Starts as IDLE, in which neither Update nor LateUpdate acts until Run or Start sets
		/// another state.
		/// </summary>
		private STATES _state ;
		private int _slotIndex;
		
		private GameObject _bikeModel ;
		// Where the model was before the studio took it, to hand it back on close.
		private Transform _bikeParent;
		private Vector3 _bikeLocalPosition;
		private Quaternion _bikeLocalRotation;
		private Camera _camera;
		private Camera _compareCamera;
		private GameObject[] _bikeRefPoints;

		private UserProfileProxy _userProfileProxy;


		/// <summary>
		/// Set by the coroutines when their capture finishes; Update leaves RUNNING for CLOSING
		/// only when both are true, and Run clears both.
		/// </summary>
		private bool _screenshotDone;
		private bool _compareScreenshotDone;
		
		#endregion

		
		
		
		#region Unity3D methods

		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake ()
		{
			Transform t = null;

			// Index i holds the bike child of BikeReferencePoint_i, or null when that child is
			// missing; each one found is hidden until its slot is shot.
			_bikeRefPoints = new GameObject[ReferencePointCount];

			for ( int i = 0; i < ReferencePointCount; i++ )
			{
                t = gameObject.transform.Find("BikeReferencePoint_" + i + "/bike");
				_bikeRefPoints[i] = (t != null ? t.gameObject : null);

				if ( t != null && t.gameObject != null )
				{
					t.gameObject.SetActive( false );
				}
			}

			t = gameObject.transform.Find("Camera");
			_camera = (t != null) ? t.GetComponent<Camera>() : null;

            t = gameObject.transform.Find("CompareCamera");
            _compareCamera = (t != null) ? t.GetComponent<Camera>() : null;
			
			_state = STATES.IDLE;
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start () 
		{
			// Move away from other content
            gameObject.transform.position = new Vector3(100f, 0f, 0f);
            gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
            gameObject.transform.rotation = Quaternion.Euler(0f, 0f, 0f);

			// Clean up
			Resources.UnloadUnusedAssets();

			// Get the model
			ModelLoaderProxy modelLoaderProxy = RalleriaApplicationFacade.GetInstance().RetrieveProxy( "ModelLoaderProxy" ) as ModelLoaderProxy;

			// Without ModelLoaderProxy the state becomes CLOSING, which Update handles on its next
			// call.
			if ( modelLoaderProxy != null )
			{
                _bikeModel = modelLoaderProxy.CurrentBike;
			}

			if ( modelLoaderProxy == null )
			{
				_state = STATES.CLOSING;
			}

			// Attach bike model to camera
			if ( _bikeModel != null )
			{
				_bikeParent = _bikeModel.transform.parent;
				_bikeLocalPosition = _bikeModel.transform.localPosition;
				_bikeLocalRotation = _bikeModel.transform.localRotation;
				// Until a capture reparents it, the model sits at the camera's origin with no
				// rotation.
				_bikeModel.transform.parent = _camera.gameObject.transform;
				_bikeModel.transform.localPosition = Vector3.zero;
				_bikeModel.transform.localRotation = Quaternion.identity;
			}
		}

		#endregion




		#region public methods
		
		/// <summary>
		/// Runs the screenshots for the specified slot.
		/// </summary>
		/// <param name='slotIndex'>
		/// Slot index.
		/// </param>
		public void Run ( int slotIndex )
		{
			// Clears both done flags so the new slot is shot from the start; a missing
			// UserProfileProxy sends the studio to CLOSING instead.
			_slotIndex = slotIndex;
			_state = STATES.RUNNING;
			
			_screenshotDone = false;
			_compareScreenshotDone = false;

			// get the user profile proxy
			UserProfileProxy userProfileProxy = RalleriaApplicationFacade.GetInstance().RetrieveProxy( "UserProfileProxy" ) as UserProfileProxy;

			if ( userProfileProxy != null )
			{
				_userProfileProxy = userProfileProxy;
			}

			if ( userProfileProxy == null )
			{
				_state = STATES.CLOSING;
			}
		}

		#endregion
		
		
		
		#region private methods

		/// <summary>
		/// Positions the bike for screenshot.
		/// </summary>
		/// <param name='index'>
		/// Reference point index.
		/// </param>
		private void PositionBikeForScreenshot ( int index )
		{
			// Shows the slot's reference point and parents the model to it at its origin, so that
			// point's transform sets the pose for the shot.
			if ( _bikeModel != null && _bikeRefPoints[index] != null )
			{
                _bikeRefPoints[index].gameObject.SetActive(true);
				_bikeModel.transform.parent = _bikeRefPoints[index].transform;
				_bikeModel.transform.localRotation = Quaternion.identity;
				_bikeModel.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
			}
		}

		/// <summary>
		/// Resets the position.
		/// </summary>
		private void ResetPosition ( int index )
		{
			// Deactivating the reference point also hides the model, which stays parented under it
			// until closing puts it back or destroys it.
			if ( _bikeRefPoints[index] != null )
			{
				_bikeRefPoints[index].gameObject.SetActive( false );
			}
		}

		private void PositionBikeForCompareScreenshot()
		{
            // The same BikeReferencePoint_compare child is used for every slot; if it or the model
            // is missing, the model stays where it is.
            Transform t = gameObject.transform.Find("BikeReferencePoint_compare/bike");

			if ( t != null && t.gameObject != null && _bikeModel != null )
			{
				t.gameObject.SetActive(true);
				_bikeModel.transform.parent = t;
				_bikeModel.transform.localRotation = Quaternion.identity;
				_bikeModel.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
			}
		}

		#endregion
		
		
		
		#region update methods

		/// <summary>
		/// LateUpdate this instance.
		/// </summary>
		private void LateUpdate ()
		{
			// LateUpdate runs after Update in the same frame, so the TAKING_SCREENSHOT set there
			// is acted on at once. The coroutine resumes at the end of that frame and sets
			// RUNNING, so each pass starts only one capture.
			switch ( _state )
			{
			case STATES.TAKING_SCREENSHOT:
					if ( !_compareScreenshotDone )
					{
						Logger.Log( "Create compare screenshot for {0}", _slotIndex );
						PositionBikeForCompareScreenshot();
						StartCoroutine( TakeCompareScreenshot() );
					}
					else if ( !_screenshotDone )
					{
						// Slots from ReferencePointCount up have no reference point. For those,
						// only the compare shot is taken and the product shot is marked done.
						if ( _slotIndex >= ReferencePointCount )
						{
							_screenshotDone = true;
							_state = STATES.RUNNING;
							return;
						}

						Logger.Log( "Create screenshot for {0}", _slotIndex );
						PositionBikeForScreenshot( _slotIndex );
						StartCoroutine( TakeScreenshot() );
					}
				break;

			default:
				break;
			}
		}

		/// <summary>
		/// Takes the compare screenshot.
		/// </summary>
		/// <returns>
		/// The compare screenshot.
		/// </returns>
		private IEnumerator TakeCompareScreenshot ()
		{
			// Resumes after the current frame has finished rendering.
			yield return new WaitForEndOfFrame();

			int width = (int)( Screen.width * screenshotMultplier );
			int height = (int)( Screen.height * screenshotMultplier );
			Texture2D tex = new Texture2D( width, height );

            CameraScreenShotController.RenderProductImage(_compareCamera, tex);

            float ratio = (float)height / (float)width;
            // Shrinks to at most 512 wide while keeping the aspect ratio: 960x540 becomes 512 x
            // floor(512 * 0.5625) = 512x288.
            int maxWidth = System.Math.Min(512, width);
			int maxHeight = Mathf.FloorToInt( maxWidth * ratio );
            alsanex.ralleria.utilities.math.TextureScale.Bilinear( tex, maxWidth, maxHeight );

			Logger.Log( "resize compare to {0}x{1}", maxWidth, maxHeight );

			// save texture to file
			if ( _userProfileProxy != null )
			{
				string file = _userProfileProxy.GetFileForCompareScreenshot( _slotIndex, _slotIndex );
				
				CameraScreenShotController.SaveTexture2DToFile( tex, file );
			}

			// Frees the texture at once, after the file is written.
			DestroyImmediate( tex );

			_compareScreenshotDone = true;
			_state = STATES.RUNNING;
		}

		/// <summary>
		/// Takes the screenshot.
		/// </summary>
		/// <returns>
		/// The screenshot.
		/// </returns>
		private IEnumerator TakeScreenshot ()
		{
			yield return new WaitForEndOfFrame();

			int width = (int)( Screen.width * screenshotMultplier );
			int height = (int)( Screen.height * screenshotMultplier );
			Texture2D tex = new Texture2D( width, height );

            // Uses the main studio camera, while the compare shot uses CompareCamera.
            CameraScreenShotController.RenderProductImage(_camera, tex);

			// size & position
            Vector2 _position = Vector2.zero;
            Vector2 _size = Vector2.zero;

            // The crop box is only computed; the full uncropped render is saved, and the box is
            // stored next to it together with the multiplier.
            CameraScreenShotController.CropFromAlphaChannel(ref tex, ref _position, ref _size);


            if (_userProfileProxy != null)
            {
                // save texture to file
                string _filename = _userProfileProxy.GetFileForBikeScreenshot(_slotIndex, _slotIndex);
                CameraScreenShotController.SaveTexture2DToFile(tex, _filename);

                // save the saving position
                _userProfileProxy.SaveBikeScreenshotPosition(_slotIndex, _position, _size, screenshotMultplier);
            }

			ResetPosition( _slotIndex );
			DestroyImmediate( tex );

			_screenshotDone = true;
			_state = STATES.RUNNING;
		}


		/// <summary>
		/// Update this instance.
		/// </summary>
		private void Update ()
		{
			// RUNNING and TAKING_SCREENSHOT alternate until both done flags are set.
			switch ( _state )
			{
			case STATES.RUNNING:
				if ( _screenshotDone && _compareScreenshotDone )
				{
					_state = STATES.CLOSING;
				}
				else
				{
					_state = STATES.TAKING_SCREENSHOT;
				}
				break;

			case STATES.CLOSING:
				// The model is destroyed only when destroyModelOnClose is set. Otherwise it goes
				// back where it was, so it outlives the studio object.
				if ( _bikeModel != null && destroyModelOnClose )
				{
					DestroyImmediate( _bikeModel );
					_bikeModel = null;
				}
				else if ( _bikeModel != null )
				{
					_bikeModel.transform.parent = _bikeParent;
					_bikeModel.transform.localPosition = _bikeLocalPosition;
					_bikeModel.transform.localRotation = _bikeLocalRotation;
				}

				if ( _camera != null )
				{
					_camera = null;
				}

                if (_compareCamera != null)
                {
                    _compareCamera = null;
                }

                _bikeRefPoints = null;

				_userProfileProxy = null;
				
				// Unloads assets that are no longer referenced and forces a garbage collection
				// once the references above are cleared.
				Resources.UnloadUnusedAssets();
				System.GC.Collect();
				
				_state = STATES.CLOSED;
				break;

			case STATES.CLOSED:
				// Set to IDLE before the callback, so this branch runs only once.
				_state = STATES.IDLE;

				if ( OnAllScreenshotsCompleted != null )
				{
					OnAllScreenshotsCompleted();
				}

				if ( gameObject != null )
				{
					gameObject.SetActive( false );
					// Deactivated, then destroyed immediately along with its child cameras and
					// reference points.
					DestroyImmediate( gameObject );
				}

				Destroy ( this );
				break;
			}
		}

		#endregion
	}
}
