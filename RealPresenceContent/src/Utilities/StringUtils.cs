using System.Globalization;
using System.Resources;

namespace RealPresenceContent.Utilities
{
    /// <summary>
    /// Looks up the program's texts by key in Strings.resx.
    /// </summary>
    public static class StringUtils
    {
        private static readonly ResourceManager m_resourceManager =
            new ResourceManager("RealPresenceContent.Utilities.Strings", typeof(StringUtils).Assembly);

        /// <summary>
        /// An unknown key gives the key itself, so a missing text shows up where it is used.
        /// </summary>
        public static string GetString(string key)
        {
            return m_resourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }
    }
}
