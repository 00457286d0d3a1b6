namespace Harvester.CoreLocalization
{
    public class LocalizationCore
    {
        /// <summary>
        /// Shared by all static members; null until SetLocalizationEngine runs, so GetLocString and
        /// Lang throw before then.
        /// </summary>
        protected static LocalizationCore _engine;

        protected virtual string LangInt { get; set; }

        protected virtual string GetLocStringInt(string key)
        {
            // Base engine returns the key unchanged.
            return key;
        }

        public static string GetLocString(string key)
        {
            return _engine.GetLocStringInt(key);
        }

        public static void SetLocalizationEngine(LocalizationCore engine)
        {
            _engine = engine;
        }

        public static string Lang
        {
            get
            {
                return _engine.LangInt;
            }
            set
            {
                _engine.LangInt = value;
            }
        }

    }
}
