using System.Collections.Generic;
using System.Linq;
using SafetyApp.Core.Abstractions;

namespace SafetyApp.Core.Helpers
{
    /// <summary>
    /// Keeps the ids of the notifications handed to the device in the settings store, so pending
    /// ones can be cancelled later.
    /// </summary>
    public static class LocalNotificationHelper
    {
        private const string IDS_KEY = "LocalNotificationIDs";

        public static IEnumerable<int> LocalNotificationIDs =>
            SettingsPlugin.Instance.GetValueOrDefault(IDS_KEY, string.Empty)
                .Split(',', System.StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();

        public static int CreateAndStoreID()
        {
            var ids = LocalNotificationIDs.ToList();
            var id = ids.Count == 0 ? 1 : ids.Max() + 1;
            ids.Add(id);
            SettingsPlugin.Instance.AddOrUpdateValue(IDS_KEY, string.Join(",", ids));
            return id;
        }

        public static void RemoveAllIDs()
        {
            SettingsPlugin.Instance.AddOrUpdateValue(IDS_KEY, string.Empty);
        }
    }
}
