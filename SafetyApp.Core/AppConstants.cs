/*
 * Gathers app-wide constant values in one static class: brand colours, button styling, server
 * addresses, timing intervals, sensor thresholds, messaging keys with shared message instances,
 * and platform keys. Other classes read members by name; CustomCheckinViewModel, for example, uses
 * REPORT_INTERVAL_MAXIMUM_SUPPORTED_HOURS. The timing constants are built from FIFTEEN_MINUTES and
 * TEN_SECONDS. The four message objects are static instances created once, when the class is first
 * used.
 */
using SafetyApp.Core.DependencyServices;
using SafetyApp.Core.MessagingCenterClasses;
using Garviro.Essentials;
using Xamarin.Forms;

namespace SafetyApp.Core
{
    public static class AppConstants
    {
        /// <summary>
        /// These byte components describe the same colour as the Blue hex string below (0x4d = 77,
        /// 0x74 = 116, 0xb0 = 176), so change the two forms together.
        /// </summary>
        public const byte BlueR = 77;
        public const byte BlueG = 116;
        public const byte BlueB = 176;

        public const int ButtonCornerRadius = 6;
        public const int ButtonBorderWidth = 3;

        /// <summary>
        /// A single-value Thickness puts 5 on all four sides. The padding variants use
        /// Thickness(left, top, right, bottom) and pad only top and bottom: 5 on most platforms and
        /// 7 on Android.
        /// </summary>
        public static readonly Thickness ButtonMargin = new Thickness(5);
        public static readonly Thickness ButtonPaddingRest = new Thickness(0, 5, 0, 5);
        public static readonly Thickness ButtonPaddingAndroid = new Thickness(0, 7, 0, 7);

        // Colors
        public static readonly string Red = "#c13d3d";
        public static readonly string Green = "#3dc141";
        public static readonly string Blue = "#4d74b0";
        public static readonly string LightBlue = "#6f8fd0";
        public static readonly string LightOrange = "#ddad7f";
        public static readonly string Orange = "#e0953e";
        public static readonly string White = "#ffffff";
        public static readonly string Black = "#000000";
        public static readonly string DarkGrey = "#8c8c8c";

        public static readonly string BLUETOOTH_DEVICE_DATABASE = "BluetoothDeviceSQLite.db3";

        //Server Urls
        public const string TERMS_OF_USE_URL = "https://www.guardapp.example/terms-use/";
        public const string LANRINO_WEBSITE_URL = "https://www.guardapp.example";
        public const string LANRINO_SUPPORT_URL = "https://help.guardapp.example";
        public const string LANRINO_API_URL = "https://api.guardmonitor.example/api/v1";
        public const string LANRINO_API_DEV_URL = "https://devapi.guardmonitor.example/api/v1";
        public const string LANRINO_IVR_NUMBER = "+1-555-010-0000";

        //CheckIn and Details times
        public const int ZERO_MINUTES = 0;
        public const int FIFTEEN_MINUTES = 15;
        public const int TEN_SECONDS = 10;
        public const int TWENTY_SECONDS = 20;
        /// <summary>
        /// 15 * 60 * 1000 = 900000 ms, and FIFTEEN_MINUTES_S below is 900 s. Changing
        /// FIFTEEN_MINUTES changes both of these and GPSBREADCRUMBS_TIME_INTERVAL.
        /// </summary>
        public const int FIFTEEN_MINUTES_MS = FIFTEEN_MINUTES * 60 * 1000;
        public const int FIFTEEN_MINUTES_S = FIFTEEN_MINUTES * 60;
        /// <summary>
        /// 10 * 1000 = 10000 ms.
        /// </summary>
        public const int LOCATION_SERVICE_PERIOD_MILLISECONDS = TEN_SECONDS * 1000;
        public const int HOLD_FOR_EMERGENCY_SECONDS = 5;
        /// <summary>
        /// CustomCheckinViewModel treats a server maximum above this many hours as an overflow and
        /// caps the pickers at 95h and 55m.
        /// </summary>
        public const int REPORT_INTERVAL_MAXIMUM_SUPPORTED_HOURS = 96;
        public const int GPSBREADCRUMBS_TIME_INTERVAL = FIFTEEN_MINUTES_MS;
        public const int GPSBREADCRUMBS_RADIUS_INTERVAL = 500;

        //GPSLocator
        public const double POSITION_DESIRED_ACCURACY_METERS = 100d;

        //Bluetooth
        public const double GRAVITY_THRESHOLD = 0.05;

        //Mice
        public const double ANGLE_THRESHOLD = 120.0;

        //Subscribed Features Service 
        public const string SUBSCRIBED_FEATURES_USERNAME = "YOUR_SUBSCRIBED_FEATURES_USERNAME";
        public const string SUBSCRIBED_FEATURES_PASSWORD = "YOUR_SUBSCRIBED_FEATURES_PASSWORD";
        public const string SUBSCRIBED_FEATURES_URL = "https://featuresapi.guardmonitor.example";

        //Gravity for mobile devices
        public const double GRAVITY = 9.80665;

        public const string UPDATE_INFO_MESSAGE = "UpdateInfoMessage";
        public const string UPDATE_MENU_MESSAGE = "UpdateMenuMessage";
        public const string INCOMING_CALL_MESSAGE = "IncomingCallMessage";
        public const string MAP_LOCATION_PERMISSION_MESSAGE = "MapLocationPermissionMessage";

        public const string IOS_APP_ID = "YOUR_IOS_APP_ID";

        //Notification Constants
        public const string LOCAL_NOTIFICATION = "LocalNotification";
        public const string LOCAL_NOTIFICATION_ID = "LocalNotificationID";
        public const string UPDATE_INFO_RECEIVER = "UpdateInfoReceiver";

        /// <summary>
        /// These fields are static but not readonly, so every reader shares the same instance and
        /// any code can reassign it.
        /// </summary>
        public static UpdateInfoMessage UPDATE_INFO_MESSAGE_OBJECT = new UpdateInfoMessage();
        public static UpdateMenuMessage UPDATE_MENU_MESSAGE_OBJECT = new UpdateMenuMessage();
        public static IncomingCallMessage INCOMING_CALL_MESSAGE_OBJECT = new IncomingCallMessage();
        public static MapLocationPermissionMessage MAP_LOCATION_PERMISSION_OBJECT = new MapLocationPermissionMessage();

        public const string UWP_MAP_KEY = "YOUR_UWP_MAP_KEY";

        // Tokens
        public const string LANRINO_ANDROID_APPCENTER = "YOUR_ANDROID_APPCENTER_SECRET";
        public const string LANRINO_IOS_APPCENTER = "YOUR_IOS_APPCENTER_SECRET";
        public const string LANRINO_UWP_APPCENTER = "YOUR_UWP_APPCENTER_SECRET";
        
        public const int BATTERY_EXHAUSTED_LEVEL_THRESHOLD = 5;
    }
}
