/*
 * Parses a platform culture string such as "en_US" into a dashed form plus language and locale
 * parts, defaulting to "en" when nothing is given.
 */
using System;

namespace RalreRel.Helpers
{
    public class PlatformCulture
    {
        public PlatformCulture(string parPlatformCultureString)
        {
            if (string.IsNullOrEmpty(parPlatformCultureString))
            {
                parPlatformCultureString = "en"; // We return "en" as a default language code.
            }

            PlatformString = parPlatformCultureString.Replace("_", "-"); // .NET expects dashes instead of underscores.

            var dashIndex = PlatformString.IndexOf("-", StringComparison.Ordinal);
            // Only the first two segments are kept: "zh-Hant-TW" gives language "zh" and locale
            // "Hant". A dash at index 0 fails this test, so the whole string becomes the language,
            // and "en-" leaves an empty locale.
            if (dashIndex > 0)
            {
                var parts = PlatformString.Split('-');
                LanguageCode = parts[0];
                LocaleCode = parts[1];
            }
            else
            {
                LanguageCode = PlatformString;
                LocaleCode = string.Empty;
            }
        }

        public string PlatformString { get; private set; }
        public string LanguageCode { get; private set; }
        public string LocaleCode { get; private set; }

        public override string ToString() => PlatformString;
    }
}
