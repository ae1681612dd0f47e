/*
 * Holds one user's profile: ids, names, contact fields, reporting settings, and nested status,
 * company, group and last position. The string fields start empty rather than null, while the
 * nested objects and NextReportInSeconds may be null.
 */
using System;

namespace Garviro.LanriNo.WebApi.Library.Models
{
    public class UserInfoDto
    {
        #region properties

        public int UserId { get; set; }

        public Guid UniqueUserId { get; set; }

        public string Login { get; set; } = string.Empty;

        public string FirstName { get; set; } = string.Empty;

        public string LastName { get; set; } = string.Empty;

        /// <summary>
        /// 2-letter language code, or empty if not set
        /// </summary>
        public string LanguageCode { get; set; } = string.Empty;

        public string Phone { get; set; } = string.Empty;

        public string Cell { get; set; } = string.Empty;

        public string Address { get; set; } = string.Empty;

        public string Comments { get; set; } = string.Empty;

        public string AdditionalInfo { get; set; } = string.Empty;

        public int ReportInterval { get; set; }

        public TimeSpan MaximumReportInterval { get; set; }

        public UserStatusDto Status { get; set; }

        public CompanySummaryDto Company { get; set; }

        public GroupSummaryDto Group { get; set; }

        public GeoPositionDto LastLocation { get; set; }

        public double? NextReportInSeconds { get; set; }

        #endregion properties

        #region Public Methods

        public string GetFullName()
        {
            // Formats as "Last, First [Login]" with ??? for any null part, while empty strings
            // stay empty. So LastName "A", FirstName "" and Login "a1" give "A,  [a1]".
            return $"{LastName ?? "???"}, {FirstName ?? "???"} [{Login ?? "???"}]";
        }

        #endregion Public Methods
    }
}
