/*
 * Drives the app through an AppRun and checks what the configurator shows and stores. Each test
 * first calls Start, which walks from Home through range select and bike select into the
 * configurator. Pick or PickPart then brings one part into the 3D carousel. Results are read back
 * from several places: the configurator proxy's current configuration, the UI tree as text, scene
 * objects and their material alpha, and the camera controller's private target attitude.
 * Accessories reduces the configuration to a sorted string of non-default part IDs, so the order
 * in which parts were added doesn't matter to the asserts.
 */
using System;
using System.Linq;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.view.components.camera;
using UnityEngine;
using Xunit;

namespace Ralleria.Tests
{
	/// <summary>
	/// Configuring a bike: starting the configurator, the edit wheel and part editor, parts with their dependency
	/// dialogs, bike and part colours, ghosting, the accessories gallery.
	/// </summary>
	public class ConfiguratorTests
	{
		/// <summary>
		/// Buttons of the message box that the dependency and removal dialogs open.
		/// </summary>
		private const string Yes = AppRun.YesButton;
		private const string No = AppRun.NoButton;

		[Fact]
		public void StartsForAModelFromBikeSelect()
		{
			using (AppRun theApp = new AppRun())
			{
				Start(theApp, "MT1");

				Assert.True(theApp.State.Is(ApplicationState.Configurator));
				Assert.Equal("MT1", Config(theApp).ModelId);
				Assert.True(theApp.Proxy<ModelLoaderProxy>(ModelLoaderProxy.NAME).CurrentBike != null, "the bike is in the scene");
				// CameraAttitude reads the controller's target, not the camera's current pose, so
				// this holds as soon as the move is started, before the camera arrives.
				Assert.Equal(new Vector3(12, 215, 0), CameraAttitude());
				Assert.Contains("Details/PriceLabel text=\"£4,899.00\"", theApp.Tree);
				Assert.Contains("CategoryTitle text=\"TOURING\"", theApp.Tree);
			}
		}

		[Fact]
		public void StartsForASavedConfiguration()
		{
			using (AppRun theFirst = new AppRun())
			{
				Start(theFirst, "MT1");
				Pick(theFirst, "STYLE (1)", "Bar-end mirrors");
				theFirst.Click("BikePartConfiguratorView/DoneButton");
				theFirst.Click("CTAButtonGroup/SaveToGarageButton/InputButton");
				theFirst.RunUntil(() => theFirst.State.Is(ApplicationState.MyGarage), "the garage");

				// The second run is built from what the first run's Stop returns, so the garage
				// saved above is there when this run opens it.
				using (AppRun theApp = new AppRun(false, theFirst.Stop()))
				{
					theApp.WaitForHome();
					theApp.Click("MainView/MyGarageBtn");
					theApp.Click("GarageView/BikeButtons_0");
					theApp.Click("BikeOverviewView/EditButton");

					Assert.True(theApp.State.Is(ApplicationState.Configurator));
					// The accessory picked in the first run comes back with the saved
					// configuration, together with its price and its mesh in the scene.
					Assert.Equal("ACC-STY-02", Accessories(theApp));
					Assert.Contains("Details/PriceLabel text=\"£4,998.00\"", theApp.Tree);
					Assert.NotNull(GameObject.Find("MT1_mirrors_barend"));
				}
			}
		}

		[Fact]
		public void EditWheelAndPartEditorMoveCameraAndGhosting()
		{
			using (AppRun theApp = new AppRun())
			{
				Start(theApp, "MT6");
				// Six wheel slots share 270 degrees: 54 a slot.
				double theAngle = WheelSlot(theApp, "COMFORT") * 54 * Math.PI / 180;
				// The drag runs from the wheel's centre along the slot's angle, measured clockwise
				// from straight up. For slot 2 the angle is 108 degrees, so the drag ends near
				// (95.1, -30.9).
				theApp.Drag("EditWheelView/EditWheel", 0, 0, (float)(100 * Math.Sin(theAngle)), (float)(100 * Math.Cos(theAngle)));

				Assert.Equal(new[] { "seat" }, theApp.Proxy<ConfiguratorProxy>(ConfiguratorProxy.NAME).SelectedPartTypes);
				Assert.Equal(new Vector3(25, 150, 0), CameraAttitude());
				// The third argument is a precision of 2 decimal places. The frame is ghosted
				// while the seat category is open.
				Assert.Equal(0.79f, Alpha("MT6_frame"), 2);
				// The category's seat stays solid (which seat stands for it follows the feed's hash order).
				Assert.Contains(UnityEngine.Object.FindObjectsOfType<MeshRenderer>(), r => r.name.StartsWith("MT6_seat") && r.materials[0].color.a == 1f);

				// The 2D list of the category's part types, its first part type picked.
				theApp.Click(PathOf(theApp, "TOURING (4)"));
				// The state prints as state/sub-state, so this shows the part editor sub-state.
				Assert.Equal("Configurator/PartConfigurator", theApp.State.ToString());
				Assert.Equal(new Vector3(15, 140, 0), CameraAttitude());
				Assert.Equal(0.3f, Alpha("MT6_frame"), 2);
				PickPart(theApp, "Top case");
				Assert.Contains("ReplacementPartUI/Details/NameLabel text=\"Top case\"", theApp.Tree);
				// Going back keeps the part shown and returns to the 2D list.
				theApp.Click("BikePartConfiguratorView/back");
				Assert.Contains("OptionalPartUI/Details/NameLabel", theApp.Tree);
				theApp.Click("BikePartConfiguratorView/DoneButton");

				Assert.Equal("Configurator/Default", theApp.State.ToString());
				Assert.Equal(1f, Alpha("MT6_frame"), 2);
				// Done keeps the part that was last shown in the carousel.
				Assert.Equal("ACC-LUG-03", Accessories(theApp));
			}
		}

		[Fact]
		public void AddsAndRemovesPartsWithTheirDialogs()
		{
			using (AppRun theApp = new AppRun())
			{
				Start(theApp, "MT6");
				Pick(theApp, "PERFORMANCE (2)", "Sport exhaust");
				theApp.Click("BikePartConfiguratorView/DoneButton");
				// Done is what raises the street-legal dialog, and Yes adds the named part.
				Assert.Contains("Caption text=\"To be street legal, add:\\ndB killer\"", theApp.Tree);
				theApp.Click(Yes);

				Assert.Equal("ACC-DBK-01,ACC-EXH-01", Accessories(theApp));
				// The expected price is the bike's base of 7199 plus every part's price. For
				// example, 7199 + 500 gives "7,699.00". "#,0.00" formats with the current
				// culture's separators.
				string thePrice = (7199 + Config(theApp).Parts.Sum(p => p.GetPriceFloat())).ToString("#,0.00");
				Assert.Contains("Details/PriceLabel text=\"£" + thePrice + "\"", theApp.Tree);
				Assert.NotNull(GameObject.Find("MT6_exhaust_sport"));

				theApp.Click("EditWheelView/Details/InputButton");
				// PathOf returns the row's PartDescription object, so stripping that suffix gives
				// the row that holds the delete button.
				theApp.Click(PathOf(theApp, "Sport exhaust").Replace("/PartDescription", "") + "/ButtonContainer/DeleteButton");
				Assert.Contains("Caption text=\"Remove Sport exhaust?\\n\\nThese parts are removed too:\\ndB killer\"", theApp.Tree);
				theApp.Click(Yes);

				// Removing the exhaust takes the part it pulled in along with it, and the price
				// falls back to the base.
				Assert.Equal("", Accessories(theApp));
				Assert.Contains("PriceListMenu/ConfigInfo/PriceLabel text=\"£7,199.00\"", theApp.Tree);
			}
		}

		[Fact]
		public void BikeAndPartColoursSetTheConfiguration()
		{
			using (AppRun theApp = new AppRun())
			{
				Start(theApp, "MT6");
				theApp.Click(PathOf(theApp, "COLOUR (2)"));
				// Two colours share the bar's 100 points.
				theApp.Touch("EditWheelView/ColorSelectBar", theApp.Tree.IndexOf("Night Black") < theApp.Tree.IndexOf("Deep Blue") ? -25 : 25, 0);

				Assert.Equal("black", Config(theApp).ModelColor);
				Assert.NotNull(GameObject.Find("MT6_tank_black"));
				// The bike mapping's material for the black frame.
				Assert.StartsWith("Frame_Black", GameObject.Find("MT6_frame").GetComponent<MeshRenderer>().materials[0].name);
				Assert.Contains("Details/PriceLabel text=\"£7,349.00\"", theApp.Tree);

				Pick(theApp, "COMFORT (2)", "Comfort seat");
				theApp.Click("ReplacementPartUI/Details/color");
				// Where the drag lands on the wheel is not fixed, so theRed records which colour
				// was chosen and each branch below has its own expected price.
				theApp.Drag("ColorWheelView/ColorWheel", 0, 40, 0, -40);
				bool theRed = theApp.Tree.Contains("ColorNameLabel text=\"RED\"");
				theApp.Click("ColorWheelView/ColorWheel/confirm_color");
				theApp.Click("BikePartConfiguratorView/DoneButton");

				Assert.Equal(theRed ? "red" : "black", Config(theApp).Parts.Single(p => p.ID == "ACC-SEA-01").SelectedColorKey);
				Assert.Contains("Details/PriceLabel text=\"£" + (theRed ? "7,598.00" : "7,578.00") + "\"", theApp.Tree);
			}
		}

		[Fact]
		public void PriceListPartOpensTheAccessoriesGalleryWithTheConfigurationsPartsInTheirColours()
		{
			using (AppRun theApp = new AppRun(true))
			{
				Start(theApp, "MT6");
				Pick(theApp, "PERFORMANCE (2)", "Sport exhaust");
				theApp.Click("BikePartConfiguratorView/DoneButton");
				theApp.Click(Yes);
				Pick(theApp, "COMFORT (2)", "Comfort seat");
				theApp.Click("ReplacementPartUI/Details/color");
				// The seat is only dragged when it isn't red already, so it always ends up red
				// here.
				if (!theApp.Tree.Contains("ColorNameLabel text=\"RED\""))
				{
					theApp.Drag("ColorWheelView/ColorWheel", 0, 40, 0, -40);
				}
				theApp.Click("ColorWheelView/ColorWheel/confirm_color");
				theApp.Click("BikePartConfiguratorView/DoneButton");

				theApp.Click("EditWheelView/Details/InputButton");
				// Tapping the part's row in the price list opens the gallery web page for that
				// part's coloured code.
				theApp.Click(PathOf(theApp, "Comfort seat").Replace("/PartDescription", "") + "/ItemInputButton");
				theApp.RunUntil(() => theApp.Tree.Contains(AppRun.Script + "window.uniwebview.dataService.openPage(\"accessoriesGallery/ACC-SEA-01-R\");"), "the seat's gallery");
				// Sends the page's data request; "scripts" then returns the scripts the app sent
				// back in reply.
				theApp.Command("page uniwebview://requestdata?type=accessoriesGallery");
				string theScripts = theApp.Command("scripts");

				// The exhaust comes in its feed's first colour, titanium or carbon as the feed's keys fall in this run.
				foreach (string thePart in new[] { "^PartCode^:^ACC-SEA-01-R^", "^Name^:^Red^", "^FormattedPrice^:^£249.00^", "^PartCode^:^ACC-EXH-01", "^PartCode^:^ACC-DBK-01^" })
				{
					Assert.Contains(thePart, theScripts);
				}
			}
		}

		[Fact]
		public void RequiredPartsComeWithTheirPartAndConflictingPartsGo()
		{
			using (AppRun theApp = new AppRun())
			{
				Start(theApp, "MT6");
				Pick(theApp, "TOURING (4)", "Side cases");
				theApp.Click("BikePartConfiguratorView/DoneButton");
				Assert.Contains("Caption text=\"Side cases needs:\\nSide case stays\\nAdd these too?\"", theApp.Tree);
				// Declining the required part drops the part that needed it too, leaving no
				// accessories.
				theApp.Click(No);
				Assert.Equal("", Accessories(theApp));

				Pick(theApp, "TOURING (4)", "Side cases");
				theApp.Click("BikePartConfiguratorView/DoneButton");
				theApp.Click(Yes);
				Assert.Equal("ACC-LUG-01,ACC-LUG-02", Accessories(theApp));

				// The required part joined under its own part type, so its carousel's standard entry swaps it out.
				Pick(theApp, "TOURING (4)", "Side case stays");
				theApp.Swipe(-1);
				theApp.Click("BikePartConfiguratorView/DoneButton");
				Assert.Equal("ACC-LUG-01", Accessories(theApp));

				Pick(theApp, "TOURING (4)", "Top case");
				theApp.Click("BikePartConfiguratorView/DoneButton");
				Pick(theApp, "COMFORT (2)", "Seat cowl");
				theApp.Click("BikePartConfiguratorView/DoneButton");
				// Done on the seat cowl raises the conflict dialog naming the top case, and Yes
				// removes the top case.
				Assert.Contains("Caption text=\"These parts do not fit together with Seat cowl:\\nTop case\\nRemove them?\"", theApp.Tree);
				theApp.Click(Yes);
				Assert.Equal("ACC-LUG-01,ACC-SEA-02", Accessories(theApp));
			}
		}

		[Fact]
		public void OptionalPartsOpenFromTheirPartAndGoWithIt()
		{
			using (AppRun theApp = new AppRun())
			{
				Start(theApp, "MT6");
				Pick(theApp, "TOURING (4)", "Top case");
				theApp.Click("BikePartConfiguratorView/DoneButton");
				// While the top case is fitted, the grab bar mesh is gone from the scene; it comes
				// back once the top case is deleted.
				Assert.Null(GameObject.Find("MT6_grabbar"));

				Pick(theApp, "TOURING (4)", "Top case");
				// Opens the top case's optional parts; one swipe reaches the inner bag.
				theApp.Click("ReplacementPartUI/Details/add_optional_parts");
				theApp.Swipe(1);
				Assert.Contains("ReplacementPartUI/Details/NameLabel text=\"Top case inner bag\"", theApp.Tree);
				theApp.Click("BikePartConfiguratorView/DoneButton");
				Assert.Equal("ACC-LUG-03,ACC-LUG-04", Accessories(theApp));

				theApp.Click("EditWheelView/Details/InputButton");
				theApp.Click(PathOf(theApp, "Top case").Replace("/PartDescription", "") + "/ButtonContainer/DeleteButton");
				theApp.Click(Yes);
				// Deleting the top case also removes the optional part that was added from it.
				Assert.Equal("", Accessories(theApp));
				Assert.NotNull(GameObject.Find("MT6_grabbar"));
			}
		}

		/// <summary>
		/// From Home to the configurator through range and bike select; a bike the range button doesn't show is
		/// swiped to on the bike carousel.
		/// </summary>
		private static void Start(AppRun aApp, string aModel)
		{
			aApp.WaitForHomePastWelcome();
			aApp.Click("MainView/ConfigureBikeBtn");
			// MT1 is behind the second range button. Every other model starts from the first
			// button and is reached by swiping.
			aApp.Click(aModel == "MT1" ? "RangeSelectView/BikeButtons_1" : "RangeSelectView/BikeButtons_0");
			ConfiguratorProxy theConfigurator = aApp.Proxy<ConfiguratorProxy>(ConfiguratorProxy.NAME);
			// Swipes at most three times, stopping once the current model matches. RunUntil then
			// waits for the match and reports the model if it never comes.
			for (int i = 0; i < 3 && theConfigurator.CurrentModelData.Code != aModel; i++)
			{
				aApp.Swipe(1);
			}
			aApp.RunUntil(() => theConfigurator.CurrentModelData.Code == aModel, aModel + " in bike select");
			aApp.Click("BikeSelectView/ConfigureButton");
		}

		/// <summary>Opens a category from the list, picks the part's type in a 2D list if there is one, and shows the part in the 3D carousel.</summary>
		private static void Pick(AppRun aApp, string aCategory, string aPart)
		{
			aApp.Click(PathOf(aApp, aCategory));
			PickPart(aApp, aPart);
		}

		private static void PickPart(AppRun aApp, string aPart)
		{
			// While a 2D list is shown without the wanted part's name, clicks ItemImage_1,
			// ItemImage_2 and so on, each click showing that item's details.
			for (int i = 1; aApp.Tree.Contains("OptionalPartUI") && !aApp.Tree.Contains("OptionalPartUI/Details/NameLabel text=\"" + aPart + "\""); i++)
			{
				aApp.Click("ItemImage_" + i);
			}
			// Select is only pressed when a 2D list was shown. Categories without one go straight
			// to the carousel.
			if (aApp.Tree.Contains("OptionalPartUI"))
			{
				aApp.Click("BikePartConfiguratorView/select");
			}
			// Gives up after three swipes without failing, so a missing part only shows in the
			// caller's later asserts.
			for (int i = 0; i < 3 && !aApp.Tree.Contains("ReplacementPartUI/Details/NameLabel text=\"" + aPart + "\""); i++)
			{
				aApp.Swipe(1);
			}
		}

		/// <summary>The path of the object that holds the label with that text (categories come in hash order).</summary>
		private static string PathOf(AppRun aApp, string aText)
		{
			// First throws if no line has the text. A line "  A/B[2]/Title text=\"X\"" is trimmed
			// and cut at its first space to "A/B[2]/Title", then cut at its last slash to
			// "A/B[2]".
			string thePath = aApp.Tree.Split('\n').First(l => l.Contains("text=\"" + aText + "\"")).Trim().Split(' ')[0];
			return thePath.Substring(0, thePath.LastIndexOf('/'));
		}

		private static int WheelSlot(AppRun aApp, string aTitle)
		{
			string theItem = PathOf(aApp, aTitle);
			// Takes the number inside the last brackets of the path, so "A/Item[2]" gives slot 2.
			return int.Parse(theItem.Substring(theItem.LastIndexOf('[') + 1).Split(']')[0]);
		}

		private static ModelConfigVO Config(AppRun aApp)
		{
			return aApp.Proxy<ConfiguratorProxy>(ConfiguratorProxy.NAME).CurrentConfig;
		}

		/// <summary>The configuration's accessories (its parts that don't come with the bike), sorted.</summary>
		private static string Accessories(AppRun aApp)
		{
			// Gives an empty string when the configuration has no accessories.
			return string.Join(",", Config(aApp).Parts.Where(p => !p.DefaultPart).Select(p => p.ID).OrderBy(id => id));
		}

		private static Vector3 CameraAttitude()
		{
			CameraMotionController theController = Camera.main.GetComponent<CameraMotionController>();
			// The field is private and read by reflection, so renaming targetAtt makes GetField
			// return null and this line throw.
			return (Vector3)typeof(CameraMotionController).GetField("targetAtt", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(theController);
		}

		/// <summary>The alpha of the part's material, which ghosting lowers.</summary>
		private static float Alpha(string aPart)
		{
			// GameObject.Find returns null for a name that isn't in the scene, and this line then
			// throws.
			return GameObject.Find(aPart).GetComponent<MeshRenderer>().materials[0].color.a;
		}
	}
}
