/*
 * `HomeFixture` starts one app, waits for Home, and disposes it after the class. xUnit hands the
 * same fixture to every test in `ModelDataTests`. The tests read the proxies the loaded feeds
 * produced: models with colours, parts, requirements, conflicts and out-of-stock models, then
 * publications and localised texts. One test saves a configuration to slot 3 of that shared app
 * and reads it back, checking which fields survive the round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using Xunit;

namespace Ralleria.Tests
{
	/// <summary>The started program, shared by the tests that only read what it loaded.</summary>
	public sealed class HomeFixture : IDisposable
	{
		/// <summary>
		/// The field initializer creates the app before the constructor waits for its home screen.
		/// </summary>
		public readonly AppRun App = new AppRun();

		public HomeFixture()
		{
			App.WaitForHome();
		}

		public void Dispose()
		{
			App.Dispose();
		}
	}

	/// <summary>
	/// What the proxies make of the bundled feeds: models, parts and their logic, the publications
	/// and their texts, and a configuration written to disk and read back.
	/// </summary>
	public class ModelDataTests : IClassFixture<HomeFixture>
	{
		private readonly AppRun _App;

		/// <summary>
		/// xUnit injects the single HomeFixture instance, so every test here uses the same running
		/// app.
		/// </summary>
		public ModelDataTests(HomeFixture aFixture)
		{
			_App = aFixture.App;
		}

		[Fact]
		public void SegmentLogicAndAccessoryFeedsBecomeModelsAndParts()
		{
			ProductDataProxy theData = _App.Proxy<ProductDataProxy>(ProductDataProxy.NAME);
			ModelVO theModel = theData.GetModelByCode("MT6");

			Assert.Equal("blue", theModel.DefaultModelColor);
			// Sorting makes the checks independent of the order the feed lists colours and parts
			// in.
			Assert.Equal(new[] { "black", "blue" }, theModel.ColorDetails.Select(c => c.Key).OrderBy(k => k));
			Assert.Equal(new[] { "ACC-SEA-01", "ACC-SEA-02" }, theModel.GetPartListOfPartType("seat").parts.Select(p => p.ID).OrderBy(i => i));

			PartVO theSideCases = theModel.GetPartOfId("ACC-LUG-01");
			Assert.Equal("touring", theSideCases.PartCategory);
			// The side cases require exactly one other part.
			Assert.Equal("ACC-LUG-02", theSideCases.Required.Single().ID);
			Assert.Contains("ACC-LUG-03", theModel.GetPartOfId("ACC-SEA-02").Conflicting);
			Assert.Contains("ACC-DBK-01", theModel.GetPartOfId("ACC-EXH-01").ComponentsToMakeStreetLegal);

			PartVO theExhaust = theModel.GetPartOfId("ACC-EXH-01");
			Assert.Equal(899f, theExhaust.Price);
			Assert.Equal("ACC-EXH-01-C", theExhaust.GetVariationCodeOfColor("carbon"));

			// MT12 is out of stock: kept apart from the models on sale.
			Assert.DoesNotContain(theData.CurrentSegment.Models, m => m.Code == "MT12");
			Assert.Equal("MT12", theData.CurrentSegment.OutOfStockModels.Single().Code);
		}

		[Fact]
		public void SettingsAndLocaleFeedsGiveThePublicationsAndTexts()
		{
			LocalizationProxy theLocale = _App.Proxy<LocalizationProxy>(LocalizationProxy.NAME);

			// Upper-casing and sorting ignore both the names' case and the feed's order.
			Assert.Equal(new[] { "DEUTSCHLAND", "INTERNATIONAL" }, theLocale.GetCountryNamesList().Select(n => n.ToUpper()).OrderBy(n => n));
			Assert.Equal("131", theLocale.GetPubIdByLocale("de-DE"));
			// The current publication is the default one, not the German 131 looked up above.
			Assert.Equal("114", theLocale.CurrentPublicationID);
			Assert.Equal("Configure a bike", theLocale.GetText("MAIN_MENU_CONFIGURE_BIKE"));
			// The segment's own text wins over the general one.
			Assert.Equal("My MT {0}", theLocale.GetText("BIKE_DEFAULT_NAME"));
			// An unknown key returns the given fallback.
			Assert.Equal("fallback", theLocale.GetText("NO_SUCH_TEXT", "fallback"));
		}

		[Fact]
		public void ConfigurationWrittenToItsSlotReadsBack()
		{
			ProductDataProxy theData = _App.Proxy<ProductDataProxy>(ProductDataProxy.NAME);
			UserProfileProxy theProfile = _App.Proxy<UserProfileProxy>(UserProfileProxy.NAME);
			ModelVO theModel = theData.GetModelByCode("MT6");
			PartVO theExhaust = new PartVO(theModel.GetPartOfId("ACC-EXH-01"));
			theExhaust.SelectedColorKey = "carbon";

			ModelConfigVO theConfig = new ModelConfigVO();
			theConfig.ModelData = theModel;
			theConfig.ModelId = theModel.Code;
			theConfig.ModelColor = "black";
			theConfig.ModelName = "Night rider";
			theConfig.Parts = new List<PartVO> { theExhaust };
			// Saves into slot 3, so the other slots of the shared app are left alone.
			theProfile.SaveConfiguration(theConfig, 3);

			ModelConfigVO theRead = theProfile.LoadConfigurationFromFile(3);
			Assert.Equal("MT6", theRead.ModelData.Code);
			Assert.Equal("black", theRead.ModelColor);
			Assert.Equal("Night rider", theRead.ModelName);
			PartVO theReadExhaust = theRead.Parts.Single(p => p.ID == "ACC-EXH-01");
			Assert.Equal("carbon", theReadExhaust.SelectedColorKey);
			// The read configuration's index is taken from the slot it was loaded from.
			Assert.Equal(3, theRead.index);
		}
	}
}
