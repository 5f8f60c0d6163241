/*
 * Shares an image through the platform composers provided by a plugin binding, or saves it to the
 * camera roll, and reports the outcome to a callback. Share is a coroutine. For the camera roll it
 * requests access and yields frame by frame until the native side records the request, then saves
 * the image or reports Denied. The camera-roll functions are native functions linked into the iOS
 * app binary. An unknown service type throws in both IsAvailable and Share.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Runtime.InteropServices;
using alsanex.ralleria.utilities.logging;

namespace alsanex.ralleria.utilities.sharing
{
	public class IOSSharing
	{
		#region Constructor
		
		public IOSSharing () {}
		
		#endregion
		
		#region Events
		
		public delegate void ShareCompleteDelegate( string aPublishedUrl, ShareResultStatus ShareResultStatus );
		
		#endregion

		#region Inner and Anonymous Types

		/// <summary>
		/// "__Internal" tells Unity the function is statically linked into the app rather than
		/// loaded from a separate library.
		/// </summary>
		[DllImport("__Internal")]
		public static extern void RequestCameraRollAccess();

		[DllImport("__Internal")]
		public static extern bool HasAccessToCameraRoll();

		[DllImport("__Internal")]
		public static extern bool HasRequestedForCameraRollAccess();
		#endregion
		
		#region Public
		
		public bool IsAvailable( SharingServiceType aSharingServiceType )
		{
			switch ( aSharingServiceType ) 
			{
				case SharingServiceType.Facebook:
				{
					return EtceteraBinding.isFacebookAvailable();
				}
				
				case SharingServiceType.Twitter:
				{
				return EtceteraBinding.isTwitterAvailable();;
				}
				
				case SharingServiceType.Email:
				{
					return EtceteraBinding.isEmailAvailable();
				}
				
				case SharingServiceType.CameraRoll:
				{
					// Always true here; permission is handled when Share runs.
					return true;
				}
				
				default:
				{
					throw new Exception();
				}
			} // Switch
		}
		
		public IEnumerator Share( SharingServiceType aSharingServiceType, string aLocalUrl, string aRemoteUrl, string aFileName, string aTitle, string aMessage, ShareCompleteDelegate aOnShareComplete )
		{
			string theUrl = null;
			ShareResultStatus theStatus = ShareResultStatus.Failed;
			
			switch ( aSharingServiceType ) 
			{
				case SharingServiceType.Facebook:
				{
					theUrl = ShareOnFacebook( aLocalUrl, aRemoteUrl, aMessage );
					// Succeeded is set even when the composer call returned false; in that case
					// theUrl is null.
					theStatus = ShareResultStatus.Succeeded;
					break;
				}
				
				case SharingServiceType.Twitter:
				{
					theUrl = ShareOnTwitter( aLocalUrl, aRemoteUrl, aMessage );
					theStatus = ShareResultStatus.Succeeded;
					break;
				}
				
				case SharingServiceType.Email:
				{
					theUrl = ShareByEmail( aLocalUrl, aRemoteUrl, aTitle, aMessage );
					theStatus = ShareResultStatus.Succeeded;
					break;
				}
				
				case SharingServiceType.CameraRoll:
				{
					// Only the first share requests access. Later shares skip straight to the
					// access check.
					if ( !HasRequestedForCameraRollAccess() )
					{
						RequestCameraRollAccess();
						while( !HasRequestedForCameraRollAccess() ) yield return null;
					}
					if ( HasAccessToCameraRoll() )
					{
						theUrl = SaveInCameraRoll( aLocalUrl, aFileName );
						theStatus = ShareResultStatus.Succeeded;
					}
                    else
                    {
                        theStatus = ShareResultStatus.Denied;
                    }
					break;
				}
				
				default:
				{
					throw new Exception();
				}
			} // Switch
			
			// A null callback is skipped, and the coroutine ends after one more frame.
			if ( aOnShareComplete != null )
			{
				aOnShareComplete( theUrl, theStatus );
			}
			yield return null;
		}
		
		public string ShareOnFacebook( string aLocalUrl, string aRemoteUrl, string aMessage )
		{
			// Returns the remote URL only when the composer call returned true.
			return ( EtceteraBinding.showFacebookComposer( aMessage, aLocalUrl ) ) ? aRemoteUrl : null;
		}
		
		public string ShareOnTwitter( string aLocalUrl, string aRemoteUrl, string aMessage )
		{
			return ( EtceteraBinding.showTweetComposer( aMessage, aLocalUrl ) ) ? aRemoteUrl : null;
		}
		
		public string ShareByEmail( string aLocalUrl, string aRemoteUrl, string aTitle, string aMessage )
		{
			FileInfo theLocalFile = new FileInfo( aLocalUrl );
			string theMimeType = null;
			// The extension is compared case-insensitively. Any extension other than jpg, jpeg or
			// png leaves the MIME type null and is only logged.
			if ( theLocalFile.Extension.ToLower() == ".jpg" || theLocalFile.Extension.ToLower() == ".jpeg" )
			{
				theMimeType = "image/jpeg";
			}
			else if( theLocalFile.Extension.ToLower() == ".png" )
			{
				theMimeType = "image/png";
			}
			else
			{
				Logger.Log( "Unable to determine the mime-type for file {0} while sending the shared image." , theLocalFile.FullName );
			}
			string bundleDisplayName = EtceteraBinding.getLocalizedString( "CFBundleDisplayName", "Ralleria" );
			// The attachment name is the app's display name plus the subtype of the mime type,
			// e.g. "image/png" gives "Ralleria.png"; with no known type it has no extension.
			string thefileName = ( theMimeType == null ) ? bundleDisplayName : String.Format( "{0}.{1}", bundleDisplayName, theMimeType.Split( '/' )[1] );
			string theSubject = aTitle;
			string theBody = aMessage;
            EtceteraBinding.showMailComposerWithAttachment( aLocalUrl, theMimeType, thefileName, null, theSubject, theBody, true );
			// Returns the remote URL whatever the mail composer does.
			return aRemoteUrl;
		}
		
		public string SaveInCameraRoll( string aLocalUrl, string aRoomName )
		{
			FileInfo theLocalFile = new FileInfo( aLocalUrl );
			// Passes the absolute path of the local file; the local URL is returned as the result.
			EtceteraBinding.saveImageToPhotoAlbum( theLocalFile.FullName );
			return aLocalUrl;
		}
		
		#endregion
	}
}
