/*
 * Platform service that reads and sets the app's current culture.
 */
using System.Globalization;

namespace SafetyApp.Core.DependencyServices
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
