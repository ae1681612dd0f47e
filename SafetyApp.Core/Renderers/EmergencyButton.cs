using System.Windows.Input;
using Xamarin.Forms;

namespace SafetyApp.Core.Renderers
{
    /// <summary>
    /// A button that reports being pressed and released; the platform renderer calls
    /// SendPressed and SendReleased from the touch events.
    /// </summary>
    public class EmergencyButton : Button
    {
        public static readonly BindableProperty CommandPressedProperty =
            BindableProperty.Create(nameof(CommandPressed), typeof(ICommand), typeof(EmergencyButton));

        public static readonly BindableProperty CommandReleasedProperty =
            BindableProperty.Create(nameof(CommandReleased), typeof(ICommand), typeof(EmergencyButton));

        public static readonly BindableProperty IsAvailableProperty =
            BindableProperty.Create(nameof(IsAvailable), typeof(bool), typeof(EmergencyButton), true);

        public ICommand CommandPressed
        {
            get => (ICommand)GetValue(CommandPressedProperty);
            set => SetValue(CommandPressedProperty, value);
        }

        public ICommand CommandReleased
        {
            get => (ICommand)GetValue(CommandReleasedProperty);
            set => SetValue(CommandReleasedProperty, value);
        }

        public bool IsAvailable
        {
            get => (bool)GetValue(IsAvailableProperty);
            set => SetValue(IsAvailableProperty, value);
        }

        /// <summary>
        /// A press counts only while the button is available; a release always does, so a
        /// countdown already started is stopped.
        /// </summary>
        public void SendPressed()
        {
            if (IsAvailable)
            {
                CommandPressed?.Execute(null);
            }
        }

        public void SendReleased()
        {
            CommandReleased?.Execute(null);
        }
    }
}
