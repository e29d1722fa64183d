using System;
using SolriLia.Apps.Domain;

namespace SolriLia.Apps.Utils
{
    /// <summary>
    /// The portal's addresses: a handbook lives at BaseUrl followed by its company code.
    /// </summary>
    public static class UrlHandler
    {
        const string HandbookPath = "handbok/";

        /// <summary>
        /// The portal's handbook address; a host points it at another portal.
        /// </summary>
        public static string BaseUrl { get; set; } = "https://portal.example/handbok/";

        public static string CurrentUrl { get; set; }

        public static string GetHandbookUrl(Handbook handbook)
        {
            return BaseUrl + handbook.Id;
        }

        /// <summary>
        /// The company code: the path segment after "handbok/" in a URL, else the text itself.
        /// </summary>
        public static string GetHandbookIdentifierFromUrl(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            int start = text.IndexOf(HandbookPath, StringComparison.Ordinal);
            if (start < 0)
            {
                return text.Trim();
            }

            string id = text.Substring(start + HandbookPath.Length);
            int end = id.IndexOfAny(new[] { '/', '?', '#' });
            return (end < 0 ? id : id.Substring(0, end)).Trim();
        }

        public static bool IsInternalUrl(Uri uri)
        {
            return uri.Host == new Uri(BaseUrl).Host;
        }
    }
}
