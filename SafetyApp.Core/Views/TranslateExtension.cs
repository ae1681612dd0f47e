using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using SafetyApp.Core.DependencyServices;
using SafetyApp.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyApp.Core.Views
{
    /// <summary>
    /// TranslateExtension to get translations in Xaml files. Implements IMarkupExtension to provide an object based on an XAML extension (that is, instances of the MarkupExtension<T> and MarkupExtension classes return a value for the property on which the extension is being set)
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        private readonly CultureInfo _ci;
        private readonly string ResourceId = typeof(AppResources).FullName;

        /// <summary>
        /// The culture is only fetched on iOS and Android; elsewhere _ci stays null and
        /// ResourceManager falls back to the current UI culture.
        /// </summary>
        public TranslateExtension()
        {
            if (Device.RuntimePlatform.Equals(Device.iOS) || Device.RuntimePlatform.Equals(Device.Android))
                _ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
        }

        public string Text { get; set; }

        /// <summary>
        /// A null Text yields an empty string; a key with no translation yields the key itself, so
        /// a missing resource shows the raw key on screen.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            // The manager is built on every call, looking up AppResources in this assembly.
            ResourceManager resmgr = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

            string translation = resmgr.GetString(Text, _ci);
            
            if (translation == null)
            {
                translation = Text; // Returns the key, which GETS DISPLAYED TO THE USER   
            }

            return translation;
        }
    }
}
