using System;

namespace CortexTools3
{
    public static class VersionExtensions
    {
        /// <summary>
        /// Parses <paramref name="text" /> as a version.
        /// </summary>
        /// <param name="v">The version returned when the text is null or no version.</param>
        /// <param name="text">The version text, e.g. "2.0.8".</param>
        /// <returns>The parsed version, else <paramref name="v" />.</returns>
        public static Version ParseOrDefault(this Version v, string text)
        {
            return Version.TryParse(text, out Version version) ? version : v;
        }
    }
}
