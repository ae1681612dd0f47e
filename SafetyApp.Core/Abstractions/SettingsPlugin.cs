using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace SafetyApp.Core.Abstractions
{
    /// <summary>
    /// The platform settings store every part of the app shares.
    /// </summary>
    public static class SettingsPlugin
    {
        public static ISettings Instance => CrossSettings.Current;
    }
}
