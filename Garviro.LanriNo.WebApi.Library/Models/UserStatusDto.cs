/*
 * Records a user's state, whether it was acknowledged, and UTC times for the state change, the
 * last and next report, and the monitoring window; the optional times are nullable.
 */
using System;
using Garviro.LanriNo.WebApi.Library.Enums;

namespace Garviro.LanriNo.WebApi.Library.Models
{
    public class UserStatusDto
    {
        public UserState State { get; set; }

        public bool IsAcknowledged { get; set; }

        public DateTime StateChangedUTC { get; set; }

        public DateTime? LastReportUTC { get; set; }

        public DateTime? NextReportUTC { get; set; }

        public DateTime? BeginMonitoringUTC { get; set; }

        public DateTime? EndMonitoringUTC { get; set; }
    }
}
