using Garviro.Essentials.Manager;
using Xamarin.Essentials;

namespace Garviro.Essentials.Events
{
    /// <summary>
    /// MotionType
    /// Different types of motions that can be recognized
    /// are 'ShakeToEmergency' and 'FallAndImpact'
    /// </summary>
    public enum MotionType
    {
        /// <summary>
        /// NoMotion is 0, which DEFAULT_MOTIONTYPE relies on. Keep the order, because these values
        /// are passed as ints.
        /// </summary>
        NoMotion,
        ShakeToEmergency,
        FallAndImpact
    }
}
