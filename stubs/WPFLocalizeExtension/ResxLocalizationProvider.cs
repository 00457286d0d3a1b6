// Stands in for WPFLocalizeExtension's ResxLocalizationProvider (namespace
// WPFLocalizeExtension.Providers), which no package registry serves.
namespace WPFLocalizeExtension.Providers
{
    /// <summary>
    /// The provider of resx resources. The program's resources are read through their designer
    /// class in the culture LocalizeDictionary holds, so the provider only has to exist.
    /// </summary>
    public class ResxLocalizationProvider
    {
        private static readonly ResxLocalizationProvider _instance = new ResxLocalizationProvider();

        public static ResxLocalizationProvider Instance
        {
            get { return _instance; }
        }
    }
}
