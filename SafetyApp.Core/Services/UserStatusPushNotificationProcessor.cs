/*
 * Turns incoming push notifications into local notifications. Raw XML content is flattened into a
 * key-to-text dictionary and then handled like an already parsed event. The user info is refreshed
 * from the server, then the notificationtype entry chooses between a status-change and a
 * report-due message. A status change alerts only when the pushed code agrees with the status
 * already held in Storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garviro.Essentials.Events;
using SafetyApp.Core.Abstractions;
using SafetyApp.Core.DependencyServices;
using SafetyApp.Core.Resources;
using Storage = SafetyApp.Core.Models.Storage;
using Garviro.LanriNo.WebApi.Client.Models;
using SafetyApp.Core.Helpers;
using System.Xml;

namespace SafetyApp.Core.Services
{
  public class UserStatusPushNotificationProcessor : IPushNotificationsProcessor
  {
    private const string NOTIFICATION_TYPE_KEY = "notificationtype";
    private const string USER_STATUS_CHANGED_TYPE = "UserStatusChanged";
    private const string REPORT_DUE_TYPE = "ReportDue";
    private const string USER_STATUS_KEY = "userstatus";
    private const string CheckInDueNowStatusCode = "3";

    private readonly ILocalNotifications _localNotifications;
    /// <summary>
    /// Pushed status codes treated as an unconfirmed emergency; IsUserInEmergencyNow matches them
    /// by substring.
    /// </summary>
    private readonly string [] _unconfirmedEmergencyStatusCodes = new[] { "4", "5", "6" };
    private readonly Storage _storage = Storage.Instance;

    public UserStatusPushNotificationProcessor(ILocalNotifications localNotifications)
    {
      _localNotifications = localNotifications;
    }

    /// <summary>
    /// Parsing runs outside the other overload's try block, so malformed XML throws to the caller.
    /// </summary>
    public async Task ProcessNotificationAsync(string content)
    {
      var pushNotificationClickedEventArgs = GetPushNotificationEventArgs(content);
      await ProcessNotificationAsync(pushNotificationClickedEventArgs);
    }

    public async Task ProcessNotificationAsync(PushNotificationEventArgs args)
    {
      try
      {
        _storage.CurrentUserInfo = await _storage.Worker.GetUserInfo();
        // A missing notificationtype key throws KeyNotFoundException, which is caught and logged
        // below; unknown types fall through the switch and do nothing.
        string notificationType = args.PushNotificationContent[NOTIFICATION_TYPE_KEY];
        switch (notificationType)
        {
          case USER_STATUS_CHANGED_TYPE:
            ProcessUserStatusChangedNotification(args.PushNotificationContent);
            break;
          case REPORT_DUE_TYPE:
            ProcessReportDueNotification();
            break;
        }
      }
      catch(Exception e)
      {
        AnalyticsHelper.LogException(e, _storage.CompanyID, _storage.UserID);
      }
    }

    private static PushNotificationEventArgs GetPushNotificationEventArgs(string content)
    {
      XmlDocument xmlDocument = new XmlDocument();
      // With no resolver, external resources referenced by the content are not fetched.
      xmlDocument.XmlResolver = null;

      xmlDocument.LoadXml(content);

      Dictionary<string, string> dataDictionary = new Dictionary<string, string>();

      // Only direct children of the first node are read; each becomes an entry keyed by its local
      // name, and a repeated name keeps the last value.
      foreach (XmlNode childNode in xmlDocument.FirstChild.ChildNodes)
      {
        dataDictionary[childNode.LocalName] = childNode.InnerText;
      }

      return new PushNotificationEventArgs(dataDictionary);
    }

    private void ProcessUserStatusChangedNotification(IDictionary<string, string> pushNotification)
    {
      var statusCode = pushNotification[USER_STATUS_KEY];
      // Emergency is checked first, so one code cannot trigger both messages. For example, code
      // "5" while Storage holds PANIC_EMERGENCY pushes the emergency alert. Code "3" while Storage
      // holds CheckInDueNow pushes the check-in message. Any other combination pushes nothing.
      if (IsUserInEmergencyNow(statusCode))
      {
        _localNotifications.Push(AppResources.Alert,
                        AppResources.AlertUnconfirmedEmergency,
                        NotificationType.Normal);
      }
      else if (IsUserInCheckInDueNow(statusCode))
      {
        _localNotifications.Push(AppResources.Alert,
                                 AppResources.CheckInDueNowNotification,
                                 NotificationType.Normal);
      }
    }

    private void ProcessReportDueNotification()
    {
      _localNotifications.Push(AppResources.Alert, AppResources.NextReportExpiresNotification, NotificationType.Normal);
    }

    private bool IsUserInCheckInDueNow(string userStatusNotification)
    {
      var userIsCurrentlyDueNow = _storage.UserStatus.Equals(UserStatus.CheckInDueNow);
      var notificationIsDueNow = userStatusNotification == CheckInDueNowStatusCode;
      return notificationIsDueNow && userIsCurrentlyDueNow;
    }
    private bool IsUserInEmergencyNow(string userStatusNotification)
    {
      var notificationIsAnyValidEmergency = _unconfirmedEmergencyStatusCodes
        .Any(code => userStatusNotification.Contains(code));
      var userIsCurrentlyInEmergency = _storage.UserStatus.Equals(UserStatus.PANIC_EMERGENCY);
      return notificationIsAnyValidEmergency && userIsCurrentlyInEmergency;
    }
  }
}
