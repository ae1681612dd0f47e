/*
 * Fetches the company's subscribed features, at most every four hours when the cache is allowed,
 * and copies them into Storage. Motion detection access is granted only if the device actually has
 * an accelerometer. After each update the menu is told to refresh through MessagingCenter. Any
 * failure resets the stored features to defaults.
 */
using Garviro.LanriNo.SubscribedFeatures.Client;
using SafetyApp.Core.Models;
using SafetyApp.Core.Helpers;
using System;
using System.Threading.Tasks;
using Garviro.Essentials.Constants;
using Garviro.Essentials.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using SafetyApp.Core.MessagingCenterClasses;

namespace SafetyApp.Core.Services
{
  public class SubscribedFeaturesService : ISubscribedFeaturesService
  {
    private readonly ISubscribedFeaturesClient _subscribedFeaturesClient;
    private readonly Storage _storage = Storage.Instance;
    private readonly TimeSpan _featureLifetime;

    public SubscribedFeaturesService(ISafetyAppAbstractFactory safetyAppAbstractFactory)
    {
      if (safetyAppAbstractFactory == null)
        throw new ArgumentNullException(nameof(safetyAppAbstractFactory));

      _subscribedFeaturesClient = safetyAppAbstractFactory.CreateSubscribedFeaturesClient();
      _featureLifetime = TimeSpan.FromHours(4);
    }

    public async Task GetFeaturesAsync(bool useCache)
    {
      try
      {
        // When useCache is false, a fetch always happens; otherwise it happens once four hours
        // have passed since the last update.
        if (!useCache || IsFeaturesExpired())
        {
          // int.Parse throws on a non-numeric CompanyID; like a failed request, that lands in the
          // catch and resets the features.
          Features features = await _subscribedFeaturesClient.GetFeatures2Async(int.Parse(_storage.CompanyID));
          _storage.FeatureLastTimeUpdated = DateTime.UtcNow;
          _storage.MobileAppAccess = features.MobileApps;
          SetFeaturesForMotionDetection(features);
          SetFeaturesForPanicButton(features);

          Xamarin.Forms.MessagingCenter.Send(AppConstants.UPDATE_MENU_MESSAGE_OBJECT, AppConstants.UPDATE_MENU_MESSAGE);
        }
      }
      catch (Exception e)
      {
        _storage.ResetSubscribedFeaturesToDefault();
        AnalyticsHelper.LogException(e);
      }
    }

    private void SetFeaturesForMotionDetection(Features features)
    {
      if (AccelerometerIsPresent())
      {
        _storage.FallImpactDetectionAccess = features.FallDetection;
        _storage.NoMotionDetectionAccess = features.NoMotionDetection;
        _storage.ShakeForEmergencyAccess = features.ShakeForEmergency;
      }
      else
      {
        _storage.FallImpactDetectionAccess = false;
        _storage.NoMotionDetectionAccess = false;
        _storage.ShakeForEmergencyAccess = false;
      }
    }

    private bool AccelerometerIsPresent()
    {
      //On some devices without Accelerometer, the featureflag api returns motionapi = true. 
      //Here we check if device has the sensor.
      try
      {
        // Already monitored means it is there; starting it again would throw.
        if (Accelerometer.IsMonitoring)
          return true;
        // Starting the sensor throws FeatureNotSupportedException on devices without one; a
        // successful start is stopped straight away.
        Accelerometer.Start(SensorSpeed.UI);
        Accelerometer.Stop();
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    private void SetFeaturesForPanicButton(Features features)
    {
      _storage.PanicButtonSubscribedFeatures = features.PanicButton;
    }

    private bool IsFeaturesExpired()
    {
      // Example: updated at 10:00 UTC and checked at 13:59 gives 3h59m, not expired; at 14:00 it
      // is exactly four hours and counts as expired.
      return DateTime.UtcNow.Subtract(_storage.FeatureLastTimeUpdated) >= _featureLifetime;
    }
  }
}
