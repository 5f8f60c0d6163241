using System;
using UnityEngine;

namespace alsanex.ralleria.utilities.sharing
{
    public static class IntentShare
    {
        public static void StartIntentActivity(string aImagePath, string aIntentTitle, string aTitle = null, string aSubject = null)
        {
            AndroidJavaClass theIntentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject theIntentObject = new AndroidJavaObject("android.content.Intent");
            theIntentObject.Call<AndroidJavaObject>("setAction", theIntentClass.GetStatic<string>("ACTION_SEND"));

            if (aImagePath != null)
            {
                AndroidJavaClass theUriClass = new AndroidJavaClass("android.net.Uri");
                AndroidJavaObject theUri = theUriClass.CallStatic<AndroidJavaObject>("parse", "file://" + aImagePath);
                theIntentObject.Call<AndroidJavaObject>("putExtra", theIntentClass.GetStatic<string>("EXTRA_STREAM"), theUri);
            }
            if (aTitle != null)
            {
                theIntentObject.Call<AndroidJavaObject>("putExtra", theIntentClass.GetStatic<string>("EXTRA_TEXT"), aTitle);
            }
            if (aSubject != null)
            {
                theIntentObject.Call<AndroidJavaObject>("putExtra", theIntentClass.GetStatic<string>("EXTRA_SUBJECT"), aSubject);
            }
            theIntentObject.Call<AndroidJavaObject>("setType", "image/*");

            AndroidJavaClass theUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject theCurrent = theUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            // A null aIntentTitle falls back to the fixed English chooser title.
            string theChooserTitle = aIntentTitle != null ? aIntentTitle : "Share using:";
            AndroidJavaObject theChooser = theIntentClass.CallStatic<AndroidJavaObject>("createChooser", theIntentObject, theChooserTitle);
            theCurrent.Call("startActivity", theChooser);
        }
    }
}
