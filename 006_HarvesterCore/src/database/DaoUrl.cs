using System;
using HarvesterCore.dataobjects;

namespace HarvesterCore.database
{
    /// <summary>
    /// Makes crawl addresses from text.
    /// </summary>
    public static class DaoUrl
    {
        /// <summary>
        /// A start address (depth 0, no parent) for an absolute address.
        /// </summary>
        public static CoreUrlBase GetInstance(String url)
        {
            return new CoreUrlBase(new Uri(url), 0, null);
        }

        /// <summary>
        /// The address in a line of text, or null when the trimmed line is not an absolute http or
        /// https address.
        /// </summary>
        public static Uri ValidateUrlUri(String text)
        {
            Uri uri;
            if (text != null && Uri.TryCreate(text.Trim(), UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return uri;
            return null;
        }
    }
}
