/*
 * Android implementation of the localization service, registered with the Xamarin.Forms dependency
 * service by the assembly attribute. It reads the device's default Java locale, has
 * LocalisationHelper narrow it to an allowed culture name, and builds a .NET CultureInfo from that
 * name. A chosen culture can then be applied to the current thread.
 */
using System;
using System.Globalization;
using System.Threading;
using RalreRel.Droid;
using RalreRel.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(Localize))]
namespace RalreRel.Droid
{
    public class Localize : ILocalize
    {
        public void SetLocale(CultureInfo ci)
        {
            // Both the formatting culture and the UI culture are set, and only on the calling
            // thread.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            Console.WriteLine("CurrentCulture set: " + ci.Name);
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            string androidLocale = "en";
            Java.Util.Locale androidCurrent = Java.Util.Locale.Default;
            androidLocale = androidCurrent.ToString();
            androidLocale = LocalisationHelper.IsAllowedCulture_ReturnValidOne(new PlatformCulture(androidLocale));

            System.Globalization.CultureInfo ci = null;
            try
            {
                // A name that .NET does not recognise raises CultureNotFoundException, which falls
                // back to neutral English.
                ci = new System.Globalization.CultureInfo(androidLocale);
            }
            catch (CultureNotFoundException)
            {
                Console.WriteLine(androidLocale + " couldn't be set, using 'en'");
                ci = new CultureInfo("en");
            }

            return ci;
        }

        public string GetLanguageCodeEvenIfNotSupported()
        {
            Java.Util.Locale androidCurrent = Java.Util.Locale.Default;
            // The device locale is not passed through LocalisationHelper here, so the language
            // code is returned even when the app does not support it.
            var platformCulture = new PlatformCulture(androidCurrent.ToString());
            return platformCulture.LanguageCode;
        }
    }
}
