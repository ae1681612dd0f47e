namespace SafetyApp.Library.Helpers
{
    /// <summary>
    /// The language part of a platform locale, e.g. "gsw" of "gsw-CH" or "gsw_CH".
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            LanguageCode = platformCultureString.Replace("_", "-").Split('-')[0];
        }

        public string LanguageCode { get; private set; }
    }
}
