// Stand-in for the Google Analytics V3 plug-in's GoogleAnalyticsV3 component (on the main camera).
// Nothing is sent anywhere: the session, the screens and the events it is asked to track are kept
// on the component, in the order they came, and each screen and event is printed as it comes.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	/// <summary>
	/// One tracked event.
	/// </summary>
	public class TrackedEvent
	{
		public string	Category;
		public string	Action;
		public string	Label;
		public long		Value;
	}

	public string IOSTrackingCode;
	public string bundleVersion;

	public bool						SessionStarted	{ get; private set; }
	public readonly List<string>		Screens			= new List<string>();
	public readonly List<TrackedEvent>	Events			= new List<TrackedEvent>();

	public void StartSession()
	{
		SessionStarted = true;
	}

	public void LogScreen(string title)
	{
		Screens.Add(title);
		Debug.Log("tracked screen: " + title);
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Events.Add(new TrackedEvent { Category = eventCategory, Action = eventAction, Label = eventLabel, Value = value });
		Debug.Log("tracked event: " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + value);
	}
}
