// Stands in for the LanriNo servers: their companies, users, subscribed features and push flags
// (from lanrino-data.json) and each user's monitoring state, which the commands received change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Garviro.LanriNo.API.Client.Models;
using Garviro.LanriNo.WebApi.Library.Commands;
using Garviro.LanriNo.WebApi.Library.Enums;
using Garviro.LanriNo.WebApi.Library.Models;
using Newtonsoft.Json;

namespace LanriNo.Server
{
    public class ServerData
    {
        public const string FileName = "lanrino-data.json";

        public List<CompanyData> Companies { get; set; } = new List<CompanyData>();
        /// <summary>The credentials the subscribed-features API takes (Basic auth).</summary>
        public string FeaturesUser { get; set; } = string.Empty;
        public string FeaturesPassword { get; set; } = string.Empty;
        /// <summary>The groups of the PushNotificationsPlatform flag.</summary>
        public List<string> PushNotificationsPlatforms { get; set; } = new List<string>();

        public static ServerData Load(string path)
        {
            var data = JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(path));
            foreach (var company in data.Companies)
            {
                company.Users.ForEach(user => user.Company = company);
            }
            return data;
        }

        public UserData FindUser(string companyId, string login, string password)
        {
            return Companies.Where(company => company.Id.ToString(CultureInfo.InvariantCulture) == companyId)
                .SelectMany(company => company.Users)
                .FirstOrDefault(user => user.Login == login && user.Password == password);
        }
    }

    public class CompanyData
    {
        public int Id { get; set; }
        public string Login { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public List<UserData> Users { get; set; } = new List<UserData>();
        public FeaturesData Features { get; set; } = new FeaturesData();
        /// <summary>Whether the company is a group of the PushNotificationsCompany flag.</summary>
        public bool PushNotifications { get; set; }
    }

    public class FeaturesData
    {
        public bool MobileApps { get; set; }
        public bool FallDetection { get; set; }
        public bool NoMotionDetection { get; set; }
        public bool ShakeForEmergency { get; set; }
        public bool PanicButton { get; set; }
    }

    public class UserData
    {
        // EscapeHtml keeps the JSON ASCII and free of & < >, which the client HTML-decodes away.
        private static readonly JsonSerializerSettings s_jsonSettings = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml };

        public int UserId { get; set; }
        public string Login { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        /// <summary>Minutes between check-ins.</summary>
        public int ReportInterval { get; set; }
        /// <summary>Longest custom check-in, in minutes.</summary>
        public int MaximumReportInterval { get; set; }

        [JsonIgnore]
        public CompanyData Company { get; set; }

        [JsonIgnore]
        public UserStatusDto Status { get; } = new UserStatusDto { State = UserState.NotSystemMonitored, StateChangedUTC = DateTime.UtcNow };

        [JsonIgnore]
        public GeoPositionDto LastLocation { get; private set; }

        /// <summary>Reports, audio and video received, in order.</summary>
        [JsonIgnore]
        public List<CommandBase> Received { get; } = new List<CommandBase>();

        /// <summary>
        /// Applies one command at time now and gives its command result.
        /// </summary>
        public string Apply(CommandBase command, DateTime now)
        {
            switch (command)
            {
                case OkCommand _:
                    CheckIn(now, ReportInterval);
                    break;
                case SetNextCommand setNext:
                    if (!int.TryParse(setNext.Time, out int minutes) || minutes <= 0 || minutes > MaximumReportInterval)
                    {
                        return CommandBase.RESULT_ERROR_CMD_FAIL;
                    }
                    CheckIn(now, minutes);
                    break;
                case EndCommand _:
                    SetState(UserState.NotSystemMonitored, now);
                    Status.NextReportUTC = null;
                    Status.EndMonitoringUTC = now;
                    break;
                case EmergencyCommand _:
                case MotionEmergencyCommand _:
                    SetState(UserState.PanicEmergency, now);
                    break;
                case GPSCommand gps:
                    if (!double.TryParse(gps.Latitude, NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
                        || !double.TryParse(gps.Longitude, NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude))
                    {
                        return CommandBase.RESULT_ERROR_CMD_FAIL;
                    }
                    var details = string.IsNullOrEmpty(gps.GPSDetails) ? (EventLocationData?)null : JsonConvert.DeserializeObject<EventLocationData>(gps.GPSDetails);
                    LastLocation = new GeoPositionDto
                    {
                        Latitude = latitude,
                        Longitude = longitude,
                        Timestamp = details?.Date ?? now,
                        DeviceName = details?.Device.Model ?? string.Empty,
                        Accuracy = details?.HorizontalAccuracy,
                        Altitude = details?.Altitude,
                        AltitudeAccuracy = details?.VerticalAccuracy,
                        Speed = details?.Speed,
                        Heading = details?.Heading
                    };
                    break;
                case ReportDataCommand report:
                    // The client HTML-encodes the text it reports.
                    report.Data = WebUtility.HtmlDecode(report.Data);
                    break;
                case ReportAudioCommand _:
                case ReportVideoCommand _:
                    break;
                case GetUserInfoCommand _:
                    return JsonConvert.SerializeObject(ToUserInfoDto(now), s_jsonSettings);
                default:
                    return CommandBase.RESULT_ERROR_CMD_FAIL;
            }

            if (command is ReportDataCommand || command.AudioAvailable() || command.VideoAvailable())
            {
                Received.Add(command);
            }
            return CommandBase.RESULT_SUCCESS;
        }

        public static string Describe(CommandBase command)
        {
            string text = command is ReportDataCommand report ? $"{command.Name} \"{report.Data}\""
                : command is GPSCommand gps ? $"{command.Name} {gps.Latitude},{gps.Longitude}"
                : command is SetNextCommand setNext ? $"{command.Name} {setNext.Time} min"
                : command.Name;
            return command.AudioAvailable() ? $"{text} +audio {command.AudioType} ({command.AudioData.Length} chars)" : text;
        }

        private void CheckIn(DateTime now, int minutes)
        {
            SetState(UserState.Ok, now);
            Status.LastReportUTC = now;
            Status.NextReportUTC = now.AddMinutes(minutes);
        }

        private void SetState(UserState state, DateTime now)
        {
            if (Status.State == state)
            {
                return;
            }
            if (Status.State == UserState.NotSystemMonitored)
            {
                Status.BeginMonitoringUTC = now;
            }
            Status.State = state;
            Status.StateChangedUTC = now;
        }

        private UserInfoDto ToUserInfoDto(DateTime now)
        {
            return new UserInfoDto
            {
                UserId = UserId,
                UniqueUserId = new Guid(MD5.HashData(Encoding.UTF8.GetBytes($"{Company.Id}/{UserId}"))),
                Login = Login,
                FirstName = FirstName,
                LastName = LastName,
                ReportInterval = ReportInterval,
                MaximumReportInterval = TimeSpan.FromMinutes(MaximumReportInterval),
                Status = Status,
                Company = new CompanySummaryDto { Id = Company.Id, Login = Company.Login, Name = Company.Name },
                LastLocation = LastLocation,
                NextReportInSeconds = (Status.NextReportUTC - now)?.TotalSeconds
            };
        }
    }
}
