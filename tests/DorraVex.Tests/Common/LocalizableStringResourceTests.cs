/*
 * Before each test, initializes the process-wide resource storage from the resources group of the
 * test config file. The tests then read texts in chosen cultures through culture scopes. They
 * check exact and neutral-culture matches, and the fallback to a default culture that is replaced
 * for the length of one test.
 */
namespace DorraVex.Tests.Common
{
	using System;
	using System.Configuration;
	using System.Globalization;
	using System.IO;
	using DorraVex.Common;
	using Xunit;

	/// <summary>
	/// Texts of localizable strings read from the resource files (Resources/DorraVex.Tests.*.resx) of the
	/// directory that the "resources" configuration group names. In the AppConnection collection, since the
	/// resource storage and its default culture are process-wide.
	/// </summary>
	[Collection("AppConnection")]
	public class LocalizableStringResourceTests
	{

		public LocalizableStringResourceTests() {
			// The config path and the resource directory it names are both resolved against
			// AppContext.BaseDirectory, so a relative directory in the file still points inside
			// the output.
			string configPath = Path.Combine(AppContext.BaseDirectory, "Core", "AppConnection.config");
			var configuration = ConfigurationManager.OpenMappedExeConfiguration(
				new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
			var group = (ResourceConfigurationSectionGroup)configuration.GetSectionGroup("dorraVex/resources");
			group.GeneralSettingsSection.ResourceDirectory = FileUtilities.MakeAbsolutePath(
				AppContext.BaseDirectory, group.GeneralSettingsSection.ResourceDirectory);
			GeneralResourceStorage.Initialize(group);
		}

		private static string ReadInCulture(string resourceItemName, string cultureName) {
			using (GeneralResourceStorage.CreateCultureScope(CultureInfo.GetCultureInfo(cultureName))) {
				// The text is read inside the scope, before the scope is disposed.
				return new LocalizableString("DorraVex.Tests", resourceItemName).Value;
			}
		}

		[Fact]
		public void Value_ReadsTextOfCurrentCultureOrItsNeutralCulture() {
			Assert.Equal("Hello", ReadInCulture("Tests.Greeting", "en-US"));
			Assert.Equal("Hallo", ReadInCulture("Tests.Greeting", "de-DE"));
		}

		[Fact]
		public void Value_FallsBackToDefaultCulture() {
			Guid defCultureId = GeneralResourceStorage.DefCultureId;
			CultureInfo defCulture = GeneralResourceStorage.DefCulture;
			// The default culture is set to en-US under a new random id.
			GeneralResourceStorage.SetDefCulture(Guid.NewGuid(), CultureInfo.GetCultureInfo("en-US"));
			try {
				// Farewell read in de-DE gives the en-US text, and Greeting read in fr-FR gives
				// Hello.
				Assert.Equal("Goodbye", ReadInCulture("Tests.Farewell", "de-DE"));
				Assert.Equal("Hello", ReadInCulture("Tests.Greeting", "fr-FR"));
			} finally {
				// The previous default is restored even when an assertion fails, because the
				// storage is shared across the collection.
				GeneralResourceStorage.SetDefCulture(defCultureId, defCulture);
			}
		}

	}
}
