namespace SafetyApp.Android.DependencyServices
{
    using System;
    using System.Globalization;
    using System.Threading;
    using Java.Util;
    using SafetyApp.Core.DependencyServices;
    using SafetyApp.Library.Helpers;

    public class Localize_Android : ILocalize
    {
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            var androidLocale = Locale.Default;
            // Android writes locales as "en_US"; .NET needs "en-US".
            var netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));

            CultureInfo ci = null;

            try
            {
                // Throws CultureNotFoundException for codes .NET does not know, handled below.
                ci = new CultureInfo(netLanguage);
            }
            catch (CultureNotFoundException)
            {
                // locale not valid .NET culture (eg. "en-ES" : English in Spain)
                // fallback to first characters, in this case "en"
                try
                {
                    // Falls back to the bare language code, e.g. "fr-XY" becomes "fr".
                    var fallback = ToDotnetFallbackLanguage(new PlatformCulture(netLanguage));
                    ci = new CultureInfo(fallback);
                }
                catch (CultureNotFoundException)
                {
                    // language not valid .NET culture, falling back to English
                    ci = new CultureInfo("en");
                }
            }

            return ci;
        }

        string AndroidToDotnetLanguage(string androidLanguage)
        {
            var netLanguage = androidLanguage;
            //certain languages need to be converted to CultureInfo equivalent
            switch (androidLanguage)
            {
                // These Android codes are remapped before .NET sees them; unlisted codes pass
                // through unchanged.
                case "ms-BN":    // "Malaysian (Brunei)" not supported .NET culture
                case "ms-MY":    // "Malaysian (Malaysia)" not supported .NET culture
                case "ms-SG":    // "Malaysian (Singapore)" not supported .NET culture
                    netLanguage = "ms"; // closest supported
                    break;
                // Android reports Indonesian with the older "in" code.
                case "in-ID":    // "Indonesian (Indonesia)" has different code in  .NET
                    netLanguage = "id-ID"; // correct code for .NET
                    break;
                case "gsw-CH":  // "Schwiizertüütsch (Swiss German)" not supported .NET culture
                    netLanguage = "de-CH"; // closest supported
                    break;
            }
            return netLanguage;
        }

        string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            // The language part alone, used only after the full code has failed.
            var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);
            switch (platCulture.LanguageCode)
            {
                case "gsw":  // Swiss German
                    netLanguage = "de-CH"; // closest supported
                    break;
            }
            return netLanguage;
        }
    }
}
