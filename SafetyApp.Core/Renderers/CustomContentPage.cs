using System;
using Xamarin.Forms;

namespace SafetyApp.Core.Renderers
{
    /// <summary>
    /// A page whose navigation-bar back arrow runs BackButtonAction when
    /// EnableBackButtonOverride is set.
    /// </summary>
    public class CustomContentPage : ContentPage
    {
        public static readonly BindableProperty EnableBackButtonOverrideProperty =
            BindableProperty.Create(nameof(EnableBackButtonOverride), typeof(bool), typeof(CustomContentPage), false);

        public Action BackButtonAction { get; set; }

        public bool EnableBackButtonOverride
        {
            get => (bool)GetValue(EnableBackButtonOverrideProperty);
            set => SetValue(EnableBackButtonOverrideProperty, value);
        }
    }
}
