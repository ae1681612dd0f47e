/*
 * Resolves a resource key set in XAML to a localized string from the AppResources resource set in
 * this assembly. On iOS and Android the culture comes from the ILocalize dependency service.
 * Elsewhere it stays null, and the ResourceManager uses the current UI culture.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Reflection;
using SafetyApp.Core.DependencyServices;
using SafetyApp.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanriNo.Views
{
    /// <summary>
    /// Lets the key be written as the extension's content instead of Text="...".
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        private readonly CultureInfo _ci;

        private readonly string ResourceId = typeof(AppResources).FullName;

        public TranslateExtension()
        {
            if (Device.RuntimePlatform.Equals(Device.iOS) || Device.RuntimePlatform.Equals(Device.Android))
                _ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            // A new ResourceManager is built on every ProvideValue call.
            ResourceManager resMgr = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

            string translation = resMgr.GetString(Text, _ci);

            // An unknown key such as "Foo" comes back unchanged as "Foo".
            if (translation == null)
                translation = Text;

            return translation;
        }
    }
}
