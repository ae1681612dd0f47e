using Xamarin.Forms;

namespace SafetyApp.Core.Renderers
{
    /// <summary>
    /// A button the Android renderer guards against double taps. Blocked and IsAvailable are
    /// bound by the pages.
    /// </summary>
    public class CustomButton : Button
    {
        public static readonly BindableProperty BlockedProperty =
            BindableProperty.Create(nameof(Blocked), typeof(bool), typeof(CustomButton), false, BindingMode.TwoWay);

        public static readonly BindableProperty IsAvailableProperty =
            BindableProperty.Create(nameof(IsAvailable), typeof(bool), typeof(CustomButton), true);

        public bool Blocked
        {
            get => (bool)GetValue(BlockedProperty);
            set => SetValue(BlockedProperty, value);
        }

        public bool IsAvailable
        {
            get => (bool)GetValue(IsAvailableProperty);
            set => SetValue(IsAvailableProperty, value);
        }
    }
}
