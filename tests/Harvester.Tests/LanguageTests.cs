using System.Globalization;
using Harvester.core;
using Harvester.CoreLocalization;
using Xunit;

namespace Harvester.Tests
{
    /// <summary>
    /// The program's localisation engine over its English and Italian resources. In the Browsers
    /// collection, whose tests also set the engine.
    /// </summary>
    [Collection("Browsers")]
    public class LanguageTests
    {
        [Fact]
        public void LangSwitchesWhatTheProgramShows()
        {
            string before = CultureInfo.CurrentUICulture.Name;
            try
            {
                new LocalizationCoreExt();
                LocalizationCore.Lang = "it";
                Assert.Equal("it", LocalizationCore.Lang);
                Assert.Equal("Fermato", LocalizationCore.GetLocString("Stopped"));
                // Keys differing only in case share one string.
                Assert.Equal("Caricato", LocalizationCore.GetLocString("loaded"));
                LocalizationCore.Lang = "en";
                Assert.Equal("Stopped", LocalizationCore.GetLocString("Stopped"));
                Assert.Equal("no such key", LocalizationCore.GetLocString("no such key"));
            }
            finally
            {
                LocalizationCore.Lang = before;
                LocalizationCore.SetLocalizationEngine(new LocalizationCore());
            }
        }
    }
}
