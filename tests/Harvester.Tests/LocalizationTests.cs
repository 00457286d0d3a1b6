using Harvester.CoreLocalization;
using Xunit;

namespace Harvester.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void BaseEngineGivesTheKeyBack()
        {
            LocalizationCore.SetLocalizationEngine(new LocalizationCore());
            Assert.Equal("Browser", LocalizationCore.GetLocString("Browser"));
        }
    }
}
