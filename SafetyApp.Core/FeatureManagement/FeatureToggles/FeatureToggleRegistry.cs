/*
 * Feature flags keyed by empty marker types: Add<T> caches whether a type is on for the current
 * platform, and Feature.IsEnabled<T> only reads that cache, so a check made before Add answers
 * false.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SafetyApp.Core.FeatureManagement.FeatureToggles
{
    /// <summary>
    /// Reads each toggle's PlatformRestrictions from the application resources when it is added.
    /// A toggle never added is off.
    /// </summary>
    public static class FeatureToggleRegistry
    {
        private static readonly Dictionary<Type, bool> s_toggles = new Dictionary<Type, bool>();

        public static void Add<T>()
        {
            // The resource must exist under the bare class name, e.g. "TogglePanicButton", and be
            // a PlatformRestrictions, or this line throws.
            var restrictions = (PlatformRestrictions)Application.Current.Resources[typeof(T).Name];
            s_toggles[typeof(T)] = restrictions.IsEnabledOn(Device.RuntimePlatform);
        }

        internal static bool IsEnabled(Type toggle)
        {
            return s_toggles.TryGetValue(toggle, out var enabled) && enabled;
        }
    }

    public static class Feature
    {
        public static bool IsEnabled<T>()
        {
            return FeatureToggleRegistry.IsEnabled(typeof(T));
        }
    }

    /// <summary>
    /// Only the Type and its name matter, as cache key and resource key.
    /// </summary>
    public class TogglePanicButton
    {
    }

    public class ToggleAlertLocalNotificationsByDefault
    {
    }
}
