using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SafetyApp.Core.Helpers
{
    public static class PermissionsHelper
    {
        /// <summary>
        /// Asks for the permission only when it is not granted yet.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission)
            where T : Permissions.BasePermission
        {
            var status = await permission.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
            {
                status = await permission.RequestAsync();
            }
            return status;
        }
    }
}
