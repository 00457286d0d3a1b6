#pragma warning disable 1587

using System.Globalization;
using Harvester.Resources;
using Harvester.CoreLocalization;
using WPFLocalizeExtension.Providers;
using WPFLocalizeExtension.Engine;

namespace Harvester.core
{
	public class LocalizationCoreExt: LocalizationCore
	{
        private static ResxLocalizationProvider _provider = ResxLocalizationProvider.Instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizationCoreExt"/> class.
        /// </summary>
		public LocalizationCoreExt ()
		{
			// Registers this instance behind the static LocalizationCore calls, so constructing it
			// is enough to route all translations here.
			LocalizationCore.SetLocalizationEngine(this);
		}

        /// <summary>
        /// acquisisce o imposta la lingua corrente
        /// </summary>
        /// <value>The lang int.</value>
        protected override string LangInt
        {
            get
            {
                // The culture name, such as "en-US", is the language code exchanged with
                // LocalizationCore.
                return LocalizeDictionary.Instance.Culture.Name;
            }
            set
            {
                // GetCultureInfo throws CultureNotFoundException for an unknown culture name.
                LocalizeDictionary.Instance.Culture =
                    CultureInfo.GetCultureInfo(value);
            }
        }

        /// <summary>
        /// Gets the localized Version of a literal.
        /// </summary>
        /// <param name="key">The string what should be localized.</param>
        /// <returns>A localized Version of the literal.</returns>
        protected override string GetLocStringInt(string key)
        {
            string loc= LocStrings.ResourceManager.GetString(key);
            // A missing or empty translation falls back to the key itself, so the interface shows
            // the key instead of a blank.
            return string.IsNullOrEmpty(loc)? key : loc;
        }
	}
}
