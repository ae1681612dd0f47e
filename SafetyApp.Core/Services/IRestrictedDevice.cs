namespace SafetyApp.Core.Services
{
    /// <summary>
    /// Synchronous check; a true result means this device may not use app features.
    /// </summary>
    public interface IRestrictedDevice
    {
        /// <summary>
        /// Indicates if device can require to access to safety app features
        /// </summary>
        bool IsRestricted(UserDevice device);
    }
}
