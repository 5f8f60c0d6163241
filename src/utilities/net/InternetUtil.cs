/*
 * Checks reachability by pinging an IP in a coroutine run on the facade's application behaviour.
 * The coroutine polls every tenth of a second until the ping finishes or the wait runs out, then
 * reports through the callback.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using alsanex.ralleria.application;
using alsanex.ralleria.utilities.logging;

namespace alsanex.ralleria.utilities.net
{
	public class InternetUtil
	{
		public delegate void InternetResult (bool hasInternet);
	    
		/// <summary>
		/// Returns immediately; the answer arrives later through aResult, on a later frame.
		/// </summary>
		public static void CheckInternet(InternetResult aResult, string aIP, float aXaxWaitInSeconds = 2.0f)
		{
			RalleriaApplicationFacade lFacade = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;
			lFacade.AppBehavior.StartCoroutine(CheckConnection(aResult, aIP, aXaxWaitInSeconds));
		}
		
		private static IEnumerator CheckConnection(InternetResult aResult, string aIP, float aXaxWaitInSeconds)
		{
			Ping pingMasterServer = new Ping(aIP);
			
			Logger.Log(pingMasterServer.ip);
			
			float startTime = Time.time;
			
			// Time.time is scaled game time, and the loop checks only every 0.1 s, so the real
			// wait can run slightly past the limit.
			while (!pingMasterServer.isDone && Time.time < startTime + aXaxWaitInSeconds)
			{
				yield return new WaitForSeconds(0.1f);
			}
			
			// True means only that the ping completed within the wait; the round-trip time is not
			// checked.
			if (aResult != null)
				aResult(pingMasterServer.isDone);
		}
		
	}
}
