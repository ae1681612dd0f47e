/*
 * Turns motion events from the MotionDetection library into emergency handling. An event must pass
 * a status check and a 15-second debounce. It then either opens the motion detection page when the
 * app is open, or pushes a local notification and starts a 30-second timer. If the timer runs out
 * while the app is still closed, the emergency and the location are sent. Without internet,
 * MotionEventCached is set instead, and the connectivity handler sends them once the network
 * returns. Shared state lives in the Storage singleton, whose detection flags also decide whether
 * events are acted on.
 */
using System;
using Garviro.Essentials;
using Garviro.Essentials.Events;
using Garviro.LanriNo.WebApi.Client.Models;
using SafetyApp.Library.Helpers;
using SafetyApp.Core.DependencyServices;
using SafetyApp.Core.Helpers;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;
using SafetyApp.Core.Abstractions;
using SafetyApp.Core.Resources;
using SafetyApp.Core.Models;

namespace SafetyApp.Core.Services
{
  public class MotionDetectionService : IMotionDetectionService
  {
    private readonly ILocationService _gpsService;
    private readonly Models.Storage _storage = Models.Storage.Instance;
    private readonly INavigationService _navigationService;
    /// <summary>
    /// Gives a closed app 30 seconds between the motion notification and the automatic emergency
    /// send; started in MotionDetection_MotionEventDetected.
    /// </summary>
    private readonly CountdownTimer _thirtySecondsWindowTimer;
    /// <summary>
    /// No-motion window handed to StartManDown: 900 seconds, or 15 minutes.
    /// </summary>
    private readonly TimeSpan _manDownDetectionThreshold = TimeSpan.FromSeconds(900);
    /// <summary>
    /// Minimum gap in seconds between two accepted motion events; closer events are ignored by
    /// IsValidTimeSinceLastEvent.
    /// </summary>
    private const int VALIDITY_THRESHOLD_SECONDS = 15;

    public MotionDetectionService()
    {
      _gpsService = SimpleIoc.Default.GetInstance<ILocationService>();
      _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
      MotionDetection.MotionEventDetected += MotionDetection_MotionEventDetected;
      Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

      //start 30 seconds countdown when app is closed after motion detection, to cancel sending the emergency 
      _thirtySecondsWindowTimer = new CountdownTimer() { StartTime = TimeSpan.FromSeconds(30), StopTime = TimeSpan.FromSeconds(0) };
      _thirtySecondsWindowTimer.TimerFinishedEvent += _thirtySecondsWindowTimer_TimerFinishedEvent;
    }

    /// <summary>
    /// Sends an emergency that was deferred while offline once internet access is reported and
    /// MotionEventCached is set. The flag is cleared last, so if any step throws it stays set and
    /// the next connectivity change tries again.
    /// </summary>
    private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
      try
      {
        if (e.NetworkAccess == NetworkAccess.Internet)
        {
          if (_storage.MotionEventCached)
          {
            _storage.CurrentUserInfo = await _storage.Worker.Emergency();
            await _gpsService.SendGeoLocationAsync();
            StopAllServices();
            _storage.MotionEventCached = false;
          }
        }
      }
      catch (Exception ex)
      {
        AnalyticsHelper.LogException(ex);
      }
    }

    /// <summary>
    /// Acts only if the app is still not opened: it sends the emergency at once when online, or
    /// leaves it cached for Connectivity_ConnectivityChanged otherwise.
    /// </summary>
    private async void _thirtySecondsWindowTimer_TimerFinishedEvent(object sender, EventArgs e)
    {
      _thirtySecondsWindowTimer.Reset();
      if (!_storage.AppOpened)
      {
        try
        {
          if(Connectivity.NetworkAccess == NetworkAccess.Internet)
          {
            _storage.CurrentUserInfo = await _storage.Worker.Emergency();
            await _gpsService.SendGeoLocationAsync();
            StopAllServices();
          }
          else
          {
            // The pending emergency is remembered rather than dropped, and is sent when internet
            // access returns.
            _storage.MotionEventCached = true;
          }
        }
        catch (Exception ex)
        {
          // A failed send is deferred the same way.
          AnalyticsHelper.LogException(ex);
          _storage.MotionEventCached = true;
        }
      }
    }

    public void StartFallImpactDetection()
    {
      try
      {
        MotionDetection.StartFallDetection(0.05, 120);
      }
      catch (Exception ex)
      {
        AnalyticsHelper.LogException(ex);
      }
    }

    public void StartNoMotionDetection()
    {
      try
      {
        MotionDetection.StartManDown(_manDownDetectionThreshold, 0.15);
      }
      catch (Exception ex)
      {
        AnalyticsHelper.LogException(ex);
      }
    }

    public void StartShakeForEmergency()
    {
      try
      {
        MotionDetection.StartShakeForEmergency(3);
      }
      catch (Exception ex)
      {
        AnalyticsHelper.LogException(ex);
      }
    }

    public void StopFallImpactDetection()
    {
      try
      {
        MotionDetection.StopFallDetection();
      }
      catch (Exception ex)
      {
        AnalyticsHelper.LogException(ex);
      }
    }

    public void StopNoMotionDetection()
    {
      try
      {
        MotionDetection.StopManDown();
      }
      catch (Exception ex)
      {
        AnalyticsHelper.LogException(ex);
      }
    }

    public void StopShakeForEmergency()
    {
      try
      {
        MotionDetection.StopShakeForEmergency();
      }
      catch (Exception ex)
      {
        AnalyticsHelper.LogException(ex);
      }
    }

    /// <summary>
    /// With all three Storage flags false, HasInvalidStatus returns true, so later motion events
    /// just stop detection again; the Start methods here do not set these flags back.
    /// </summary>
    public void StopAllServices()
    {
      try
      {
        MotionDetection.StopAllServices();
        _storage.NoMotionDetection = false;
        _storage.ShakeForEmergency = false;
        _storage.FallImpactDetection = false;
      }
      catch (Exception ex)
      {
        AnalyticsHelper.LogException(ex);
      }
    }

    /// <summary>
    /// Starts only the detectors whose argument is true; it neither stops the others nor changes
    /// the Storage flags.
    /// </summary>
    public void ResetAllServices(bool manDown, bool shakeForEmergency, bool fallDetection)
    {
      if (manDown)
        StartNoMotionDetection();
      if (shakeForEmergency)
        StartShakeForEmergency();
      if (fallDetection)
        StartFallImpactDetection();
    }

    /// <summary>
    /// Events that arrive during an unconfirmed emergency or while watching, or with no detection
    /// flag set, shut detection down. Events within 15 seconds of the last accepted one are
    /// dropped.
    /// </summary>
    private void MotionDetection_MotionEventDetected(object sender, MotionEventArgs e)
    {
      try
      {
        if (HasInvalidStatus())
        {
          StopAllServices();
          return;
        }

        if (IsValidTimeSinceLastEvent())
        {
          _storage.MotionEventTimestamp = DateTime.UtcNow.Ticks;
          if (_storage.AppOpened)
          {
            Device.BeginInvokeOnMainThread(() =>
            {
              // The timestamp was just set, so this normally passes; it fails only if the callback
              // runs 30 seconds or more later and no cached event is pending.
              if (TimeSpan.FromTicks(DateTime.UtcNow.Ticks - _storage.MotionEventTimestamp).TotalSeconds < 30 || _storage.MotionEventCached)
              {
                _navigationService.SetRootPage(PageLocator.MotionDetectionPage);
                _storage.MotionEventCached = false;
              }
            });
          }
          else
          {
            var notificationType = _storage.AlertLocalNotifications ? NotificationType.Alert : NotificationType.Normal;

            Xamarin.Forms.DependencyService.Get<ILocalNotifications>().Push(
              AppResources.Alert,
              TranslateMotionType(e.Motion) + " " + AppResources.MotionDetectionNotification,
              notificationType);

            _thirtySecondsWindowTimer.Start();
          }
        }
      }
      catch (Exception ex)
      {
        AnalyticsHelper.LogException(ex);
      }
    }

    private bool HasInvalidStatus()
    {
      return _storage.UserStatus == UserStatus.UNCONFIRMED_EMERGENCY ||
        _storage.UserStatus == UserStatus.Watching ||
        !(_storage.NoMotionDetection || _storage.ShakeForEmergency || _storage.FallImpactDetection);
    }

    /// <summary>
    /// Strict comparison of elapsed UTC ticks: a previous event 15 s ago is still rejected, one 16
    /// s ago is accepted.
    /// </summary>
    private bool IsValidTimeSinceLastEvent()
    {
      return TimeSpan.FromTicks(DateTime.UtcNow.Ticks - _storage.MotionEventTimestamp).TotalSeconds > VALIDITY_THRESHOLD_SECONDS;
    }

    /// <summary>
    /// Any motion type not listed falls back to the generic motion-detected title.
    /// </summary>
    private string TranslateMotionType(MotionType motionType)
    {
      string motionName;
      switch (motionType)
      {
        case MotionType.NoMotion:
          motionName = AppResources.ManDown;
          break;
        case MotionType.ShakeToEmergency:
          motionName = AppResources.ShakeForEmergency;
          break;
        case MotionType.FallAndImpact:
          motionName = AppResources.FallDetection;
          break;
        default:
          motionName = AppResources.MotionDetectedTitle;
          break;
      }
      return motionName;
    }

    /// <summary>
    /// Resets the 30-second window timer that a background motion event started.
    /// </summary>
    public void StopCountDown()
    {
      _thirtySecondsWindowTimer.Reset();
    }
  }
}
