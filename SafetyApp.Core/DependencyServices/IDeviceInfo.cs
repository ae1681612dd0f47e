using System;

namespace SafetyApp.Core.DependencyServices
{
    /// <summary>
    /// Dates and times in the device's own formats.
    /// </summary>
    public interface IDeviceInfo
    {
        string ConvertDateTimeToDeviceShortDateFormat(DateTime? inputDateTime);

        string ConvertDateTimeToDeviceTimeFormat(DateTime? inputDateTime);
    }
}
