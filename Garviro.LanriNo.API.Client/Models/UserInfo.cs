/*
 * Holds one user's latest known state: name, status, position with accuracy, a flag for a command
 * in progress, the wait until the next report and the raw DTO. The constructor gives each field an
 * explicit "nothing known" value, so a fresh instance can be shown before any reply arrives.
 */
using System;
using Garviro.LanriNo.WebApi.Client.Models;
using Garviro.LanriNo.WebApi.Library.Models;

namespace Garviro.LanriNo.API.Client.Models
{
    public class UserInfo
    {
        public UserInfo()
        {
            UserName = String.Empty;
            UserStatus = UserStatus.UNKNOWN;
            // NaN means no position has been read yet; PositionIsUnknown is set alongside it
            // rather than worked out from these values.
            Latitude = Double.NaN;
            Longitude = Double.NaN;
            Accuracy = Double.NaN;
            PositionIsUnknown = true;
            CommandInProgress = false;
            NextReport = TimeSpan.Zero;
            UserInfoDto = new UserInfoDto();
        }

        public Guid UniqueUserId { get; set; }

        public string UserName { get; set; }

        public UserStatus UserStatus { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Accuracy { get; set; }

        public Boolean PositionIsUnknown { get; set; }

        public Boolean CommandInProgress { get; set; }

        public TimeSpan NextReport { get; set; }

        public UserInfoDto UserInfoDto { get; set; }
    }
}
