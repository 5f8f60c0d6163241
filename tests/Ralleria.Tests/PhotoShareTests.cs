using System;
using System.IO;
using System.Linq;
using System.Threading;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.view.components.camera;
using UnityEngine;
using Xunit;

namespace Ralleria.Tests
{
	/// <summary>
	/// The photo studio (camera angles from the photo-targets feed), the photo filters on the main
	/// camera, and sharing the picture through the Android share intent.
	/// </summary>
	public class PhotoShareTests
	{
		/// <summary>Starts offline, configures the first bike, shares it and closes the studio's start overlay.</summary>
		private static AppRun StartInPhotoStudio()
		{
			AppRun theApp = new AppRun();
			theApp.WaitForHomePastWelcome();
			theApp.Click("MainView/ConfigureBikeBtn");
			theApp.RunUntil(() => theApp.State.Is(ApplicationState.RangeSelect), "range select");
			theApp.Click("RangeSelectView/BikeButtons_0");
			theApp.RunUntil(() => theApp.Tree.Contains("BikeSelectView/ConfigureButton"), "bike select");
			theApp.Click("BikeSelectView/ConfigureButton");
			theApp.RunUntil(() => theApp.State.Is(ApplicationState.Configurator), "the configurator");
			// "Share my bike" saves the bike first, then opens the studio.
			theApp.Click("ShareMyBikeButton/InputButton");
			theApp.RunUntil(() => theApp.State.Is(ApplicationState.PhotoStudio), "the photo studio");
			theApp.Click("PhotoStudioView/Overlay/OverlayStartButton");
			return theApp;
		}

		/// <summary>Turns the studio's photo-angle wheel to its last angle (index 3 of four).</summary>
		private static void TurnToLastAngle(AppRun theApp)
		{
			theApp.Drag("PhotoStudioView/PhotoAnglesEditWheel", 0, 0, -100, 0);
		}

		[Fact]
		public void PhotoAngleWheelSetsTheFeedsCameraTargetAndBackReturnsToTheConfigurator()
		{
			using (AppRun theApp = StartInPhotoStudio())
			{
				// The save's garage screenshot hands the configurator's bike back for the studio.
				Assert.NotNull(GameObject.Find("MT6_frame"));
				TurnToLastAngle(theApp);
				// phototargets.json, fourth target: position (0, 4, -1), zoom 4.
				CameraMotionController theCamera = Camera.main.GetComponent<CameraMotionController>();
				Assert.Equal(new Vector3(0f, 4f, -1f), theCamera.cameraPosition);
				Assert.Equal(4f, theCamera.distance);
				Assert.True(theCamera.enabled);

				theApp.Click("PhotoStudioView/back");
				Assert.True(theApp.State.Is(ApplicationState.Configurator), theApp.State.ToString());
				Assert.NotNull(GameObject.Find("MT6_frame"));
			}
		}

		[Fact]
		public void TheSecondAngleCanBeShot()
		{
			using (AppRun theApp = StartInPhotoStudio())
			{
				Assert.Contains("PhotoAnglesEditWheel/ButtonItem interactable=false", theApp.Tree);
				theApp.Drag("PhotoStudioView/PhotoAnglesEditWheel", 0, 0, 100, 0);
				// phototargets.json, second target: position (-4, 1, 0).
				Assert.Equal(new Vector3(-4f, 1f, 0f), Camera.main.GetComponent<CameraMotionController>().cameraPosition);
				theApp.Click("PhotoStudioView/PhotoAnglesEditWheel/ButtonItem");
				Assert.True(theApp.State.Is(ApplicationState.PhotoFilters), theApp.State.ToString());
			}
		}

		[Fact]
		public void FilterButtonPutsItsLookUpTableOnTheMainCamera()
		{
			using (AppRun theApp = StartInPhotoStudio())
			{
				TurnToLastAngle(theApp);
				theApp.Click("PhotoStudioView/PhotoAnglesEditWheel/ButtonItem");
				Assert.True(theApp.State.Is(ApplicationState.PhotoFilters), theApp.State.ToString());

				// Filter button 3 loads filter_2 (button 0 is "no filter").
				theApp.Click("FilterButtonGroup/RadioButton_3/InputButton");
				AmplifyColorEffect theEffect = Camera.main.GetComponent<AmplifyColorEffect>();
				Assert.True(theEffect.enabled);
				Assert.Equal("filter_2", theEffect.LutTexture.name);
			}
		}

		[Fact]
		public void RenamingInTheStudioKeepsTheNameAndAnUnchangedNameIsNotSavedAgain()
		{
			using (AppRun theApp = StartInPhotoStudio())
			{
				string theFile = Path.Combine(theApp.DataPath, "configs", "config_0", "bike.json");
				theApp.Type("PhotoStudioView/Logo/Background/Name", "Track day");
				theApp.RunUntil(() => File.ReadAllText(theFile).Contains("TRACK DAY"), "the renamed slot");
				DateTime theWritten = File.GetLastWriteTimeUtc(theFile);
				Thread.Sleep(50);
				theApp.Type("PhotoStudioView/Logo/Background/Name", "track day");
				theApp.Run(1f);
				Assert.Equal(theWritten, File.GetLastWriteTimeUtc(theFile));
			}
		}

		[Fact]
		public void DoneWritesThePictureWithLogosAndSharesItsFileUri()
		{
			using (AppRun theApp = StartInPhotoStudio())
			{
				TurnToLastAngle(theApp);
				theApp.Click("PhotoStudioView/PhotoAnglesEditWheel/ButtonItem");
				Host.AndroidCalls.Clear();
				theApp.Click("PhotoFilterView/DoneButton");

				// The intent's stream is the written file, as a file URI.
				string thePath = Path.Combine(theApp.DataPath, "shared.png");
				Host.AndroidCall theParse = Host.AndroidCalls.Single(c => c.ClassName == "android.net.Uri" && c.Method == "parse");
				Assert.Equal("file://" + thePath, theParse.Args[0]);
				Assert.Contains(Host.AndroidCalls, c => c.Method == "startActivity");

				// The screen's size; nothing is drawn, so only the blended logos are opaque: the
				// app logo 30 px in from the bottom left, the bike logo 30 px in from the top right.
				WWW theFile = new WWW((string)theParse.Args[0]);
				theApp.RunUntil(() => theFile.isDone, "the picture read back");
				Texture2D thePicture = theFile.texture;
				Assert.Equal(Screen.width, thePicture.width);
				Assert.Equal(Screen.height, thePicture.height);
				Color32[] thePixels = thePicture.GetPixels32();
				Assert.Equal(255, thePixels[31 * thePicture.width + 31].a);
				Assert.Equal(255, thePixels[(thePicture.height - 32) * thePicture.width + thePicture.width - 32].a);
				Assert.Equal(0, thePixels[(thePicture.height / 2) * thePicture.width + thePicture.width / 2].a);
			}
		}
	}
}
