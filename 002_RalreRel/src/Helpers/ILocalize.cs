/*
 * Platform contract that reads the current culture and language code, and sets the locale.
 */
using System.Globalization;

namespace RalreRel.Helpers
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        string GetLanguageCodeEvenIfNotSupported();

        void SetLocale(CultureInfo ci);
    }
}
