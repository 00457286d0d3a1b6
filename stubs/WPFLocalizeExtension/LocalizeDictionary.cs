// Stands in for WPFLocalizeExtension's LocalizeDictionary (namespace WPFLocalizeExtension.Engine),
// which no package registry serves.
using System.Globalization;
using System.Threading;

namespace WPFLocalizeExtension.Engine
{
    /// <summary>
    /// Holds the culture that resources are read in.
    /// </summary>
    public class LocalizeDictionary
    {
        private static readonly LocalizeDictionary _instance = new LocalizeDictionary();

        public static LocalizeDictionary Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The UI culture of the calling thread; setting it also makes it the default of new threads,
        /// so a ResourceManager asked without a culture answers in it.
        /// </summary>
        public CultureInfo Culture
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
            set
            {
                Thread.CurrentThread.CurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
            }
        }
    }
}
