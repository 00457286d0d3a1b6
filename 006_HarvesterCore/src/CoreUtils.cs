using System;
using Harvester.CoreLocalization;

namespace HarvesterCore
{
    /// <summary>
    /// The core's last error, for the program to report (Utils.IsError reads LastErrorText).
    /// </summary>
    public static class CoreUtils
    {
        private static volatile String[] _lastError;

        /// <summary>
        /// Records a failure: what (a setting or object) could not be done op (an action) with
        /// arg, e.g. ("CachePath", "write", path). what and op are resource keys.
        /// </summary>
        public static void LastError(String what, String op, String arg)
        {
            _lastError = new[] { what, op, arg };
        }

        public static void LastErrorClear()
        {
            _lastError = null;
        }

        /// <summary>
        /// The last error in the current language ("Cache folder: write: C:\cache"), or null.
        /// </summary>
        public static String LastErrorText
        {
            get
            {
                String[] error = _lastError;
                return error == null ? null
                    : LocalizationCore.GetLocString(error[0]) + ": " + LocalizationCore.GetLocString(error[1]) + ": " + error[2];
            }
        }
    }
}
