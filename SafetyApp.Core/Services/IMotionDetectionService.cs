/*
 * Starts and stops fall impact, no-motion and shake detection one by one or together;
 * ResetAllServices takes one flag per detector.
 */
namespace SafetyApp.Core.Services
{
    public interface IMotionDetectionService
    {
        void StartFallImpactDetection();

        void StartNoMotionDetection();

        void StartShakeForEmergency();

        void StopFallImpactDetection();

        void StopNoMotionDetection();

        void StopShakeForEmergency();

        void StopAllServices();

        void ResetAllServices(bool manDown, bool shakeForEmergency, bool fallDetection);

        void StopCountDown();
    }
}
