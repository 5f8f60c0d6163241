/*
 * Keeps named pools of AudioSource components found on child objects and lets callers fill, play,
 * stop, mute and empty them by key. Awake builds the key-to-list map by looking up child
 * transforms. LoadSounds then attaches clips from Resources to those sources by their position in
 * each list, so the map must exist before LoadSounds runs. A key may hold several sources in
 * registration order, and Play uses either the first or a random one. UnloadSounds releases and
 * clears every clip, after which LoadSounds can fill the sources again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace alsanex.ralleria.view.components
{
	class AudioContainerBehavior : MonoBehaviour {
		
		/// <summary>
		/// Maps each sound key to its sources in registration order; a key whose child object was
		/// not found still gets an entry, possibly with an empty list.
		/// </summary>
		Dictionary<string,List<AudioSource>> soundMap = new Dictionary<string, List<AudioSource>>();
		
		public AudioContainerBehavior ()
		{
		}

		/// <summary>
		/// Unity calls this once when the component wakes, so the map is built before LoadSounds or
		/// Play can be called on it.
		/// </summary>
		public void Awake()
		{
			AddSoundMapEntry("MUSIC", "Music");
			
			AddSoundMapEntry("MAIN_MENU_MY_GARAGE", "SFX/MainMenu_MyGarage");
			AddSoundMapEntry("MAIN_MENU_BUILD_MY_BIKE", "SFX/MainMenu_BuildMyBike");
			AddSoundMapEntry("MAIN_MENU_TRACK_MY_RIDE", "SFX/MainMenu_TrackMyRide");
			AddSoundMapEntry("MAIN_MENU_GENERIC", "SFX/MainMenu_Generic");
			
			AddSoundMapEntry("BIKE_SELECT_BUILD_MY_BIKE", "SFX/BikeSelect_BuildMyBike");
			AddSoundMapEntry("BIKE_SELECT_CHANGE_SELECTION", "SFX/BikeSelect_ChangeSelection");
			
			AddSoundMapEntry("PHOTO_MODE_SELECT_FILTER", "SFX/PhotoMode_SelectFilter");
			AddSoundMapEntry("PHOTO_MODE_TAKE_PICTURE", "SFX/PhotoMode_TakePicture");
			
			AddSoundMapEntry("BIKE_OVERVIEW_SELECT_BIKE", "SFX/BikeOverview_SelectBike");
			
			AddSoundMapEntry("CONFIGURATOR_WHEEL_ROTATE", "SFX/Configurator_WheelRotate");
			AddSoundMapEntry("CONFIGURATOR_WHEEL_SELECT", "SFX/Configurator_WheelSelect");
			AddSoundMapEntry("CONFIGURATOR_WHEEL_LIST", "SFX/Configurator_WheelList");
			AddSoundMapEntry("CONFIGURATOR_COLOR_CHANGED", "SFX/Configurator_ColorChanged");
			AddSoundMapEntry("CONFIGURATOR_DONE", "SFX/Configurator_Done");
			// These three registrations share one key, giving a list of up to three sources at
			// positions 0, 1 and 2 in this order, which LoadSound addresses by index.
			AddSoundMapEntry("CONFIGURATOR_ATTACH_PART", "SFX/Configurator_AttachPart_0");
			AddSoundMapEntry("CONFIGURATOR_ATTACH_PART", "SFX/Configurator_AttachPart_1");
			AddSoundMapEntry("CONFIGURATOR_ATTACH_PART", "SFX/Configurator_AttachPart_2");
			AddSoundMapEntry("CONFIGURATOR_VIEW_OPTIONS", "SFX/Configurator_ViewOptions");
			AddSoundMapEntry("CONFIGURATOR_DONE_CATEGORY", "SFX/Configurator_DoneCategory");
			AddSoundMapEntry("CONFIGURATOR_BACK", "SFX/Configurator_Back");
			AddSoundMapEntry("CONFIGURATOR_GENERIC", "SFX/Configurator_Generic");
			AddSoundMapEntry("CONFIGURATOR_CAROUSEL_SELECT", "SFX/Configurator_CarouselSelect");
			AddSoundMapEntry("CONFIGURATOR_SWIPE_PART", "SFX/Configurator_SwipePart");
			
			AddSoundMapEntry("NOTIFICATIONS_YES", "SFX/Notifications_Yes");
			AddSoundMapEntry("NOTIFICATIONS_NO", "SFX/Notifications_No");
		}

		public void LoadSounds()
		{
			LoadSound("MUSIC", "Sounds/Ralleria_Background_music_v2", 0);

			LoadSound("MAIN_MENU_MY_GARAGE", "Sounds/BORN TO RIDE/My garage", 0);
			LoadSound("MAIN_MENU_BUILD_MY_BIKE", "Sounds/BORN TO RIDE/Build my bike", 0);
			LoadSound("MAIN_MENU_TRACK_MY_RIDE", "Sounds/BORN TO RIDE/Track my ride", 0);
			LoadSound("MAIN_MENU_GENERIC", "Sounds/HAMBURGER MENU/GENERIC menu item", 0);
			
			LoadSound("BIKE_SELECT_BUILD_MY_BIKE", "Sounds/BIKE SELECTION SCREEN/Build my bike", 0);
			LoadSound("BIKE_SELECT_CHANGE_SELECTION", "Sounds/OVERVIEW SCREEN/Swipe bike", 0);
			
			LoadSound("PHOTO_MODE_SELECT_FILTER", "Sounds/PHOTO MODE/Filter selection", 0);
			LoadSound("PHOTO_MODE_TAKE_PICTURE", "Sounds/PHOTO MODE/Photo button", 0);
			
			LoadSound("BIKE_OVERVIEW_SELECT_BIKE", "Sounds/OVERVIEW SCREEN/Select bike", 0);
			
			LoadSound("CONFIGURATOR_WHEEL_ROTATE", "Sounds/CONFIGURATOR/Wheel", 0);
			LoadSound("CONFIGURATOR_WHEEL_SELECT", "Sounds/CONFIGURATOR/Select category", 0);
			LoadSound("CONFIGURATOR_WHEEL_LIST", "Sounds/CONFIGURATOR/Wheel - list", 0);
			LoadSound("CONFIGURATOR_COLOR_CHANGED", "Sounds/CONFIGURATOR/Color selection", 0);
			LoadSound("CONFIGURATOR_DONE", "Sounds/CONFIGURATOR/IM DONE", 0);
			// Indices 0 to 2 address the list built by the three CONFIGURATOR_ATTACH_PART
			// registrations; if one child was missing the list is shorter, so later clips land on
			// shifted sources and the last index is skipped, e.g. without the _1 child, index 1
			// holds the _2 source and index 2 is ignored.
			LoadSound("CONFIGURATOR_ATTACH_PART", "Sounds/CONFIGURATOR/Part attach large", 0);
			LoadSound("CONFIGURATOR_ATTACH_PART", "Sounds/CONFIGURATOR/Part attach light", 1);
			LoadSound("CONFIGURATOR_ATTACH_PART", "Sounds/CONFIGURATOR/Part attach medium", 2);
			LoadSound("CONFIGURATOR_VIEW_OPTIONS", "Sounds/CONFIGURATOR/View option", 0);
			LoadSound("CONFIGURATOR_DONE_CATEGORY", "Sounds/CONFIGURATOR/Done inside category", 0);
			LoadSound("CONFIGURATOR_BACK", "Sounds/CONFIGURATOR/Back button", 0);
			LoadSound("CONFIGURATOR_GENERIC", "Sounds/CONFIGURATOR/Contact garage share generic", 0);
			LoadSound("CONFIGURATOR_CAROUSEL_SELECT", "Sounds/CONFIGURATOR/Carousel select", 0);
			LoadSound("CONFIGURATOR_SWIPE_PART", "Sounds/CONFIGURATOR/Swipe part", 0);
			
			LoadSound("NOTIFICATIONS_YES", "Sounds/NOTIFICATIONS/GENERIC approve", 0);
			LoadSound("NOTIFICATIONS_NO", "Sounds/NOTIFICATIONS/GENERIC cancel", 0);
		
		}

		public void UnloadSounds()
		{
			foreach (KeyValuePair<string,List<AudioSource>> soundList in soundMap) {
				foreach (AudioSource soundSource in soundList.Value) {
					// Releases the loaded clip asset and clears the reference, so the source has
					// no clip until LoadSounds assigns one again.
					Resources.UnloadAsset(soundSource.clip);
					soundSource.clip = null;
				}
			}
		}
		
		/// <summary>
		/// Finds the child by path under this transform and appends its AudioSource to the key's
		/// list; a missing child or component still creates the key but adds nothing.
		/// </summary>
		private void AddSoundMapEntry(string sndName, string gameObjectName)
		{
			// scan our transforms for source
			Transform trans = transform.Find(gameObjectName);
			AudioSource audioSource = trans != null ? trans.gameObject.GetComponent<AudioSource>() : null;
			
			// add to map
			if (!soundMap.ContainsKey(sndName)) {
				List<AudioSource> soundList = new List<AudioSource>();
				if (audioSource != null) soundList.Add(audioSource);
				soundMap.Add(sndName, soundList);
			}
			else {
				List<AudioSource> soundList = soundMap[sndName];
				if (audioSource != null) soundList.Add(audioSource);
			}
		}
		
		/// <summary>
		/// Assigns the Resources clip to the source at the given list position; an unknown key or
		/// an out-of-range index does nothing, and Resources.Load yields null when no clip exists
		/// at the path.
		/// </summary>
		private void LoadSound(string sndName, string resPath, int index)
		{
			List<AudioSource> soundList = null;
			
			if (soundMap.ContainsKey(sndName)) {
				soundList = soundMap[sndName];				
				if (index < 0 || index >= soundList.Count) {
					return;
				}
				
				if (soundList[index] != null) {
					soundList[index].clip = Resources.Load<AudioClip>(resPath);
				}
			}
		}
		

		/// <summary>
		/// Plays the given sound
		/// </summary>
		/// <param name="name">Sound name.</param>
		/// <param name="random">If set to <c>true</c> will choose a random sound from the pool if multiple are found.</param>
		public void Play(string name, bool random = false)
		{
			if (soundMap.ContainsKey(name)) {
				List<AudioSource> soundList = soundMap[name];
				
				// An empty list, left when no child was found at registration, makes the call play
				// nothing.
				if (soundList != null && soundList.Count > 0)
				{
					if (!random)
					{
						if (soundList[0] != null) {
							soundList[0].Play();
						}
					}
					else
					{
						var rand = new System.Random();
						// Next(Count) returns a value from 0 to Count-1, e.g. 0, 1 or 2 for the
						// three attach sources.
						int idx = rand.Next(soundList.Count);
						
						if (soundList[idx] != null) {
							soundList[idx].Play();
						}
					}
				}
			}
		}
		
		public void StopAllSounds()
		{
			foreach (KeyValuePair<string,List<AudioSource>> snd in soundMap) {
				foreach (AudioSource sound in snd.Value) {
					sound.Stop();
				}
			}
		}
		
		public void MuteAllSounds(bool mute)
		{
			foreach (KeyValuePair<string, List<AudioSource>> snd in soundMap) {
				foreach (AudioSource sound in snd.Value) {
					// Muting keeps sources playing silently, unlike StopAllSounds, which halts
					// them.
					sound.mute = mute;
				}
			}
		}
	}
}
