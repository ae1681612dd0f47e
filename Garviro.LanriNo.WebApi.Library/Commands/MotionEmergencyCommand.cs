/*
 * Declares the command named "motion_emergency", adding nothing to CommandBase.
 */
namespace Garviro.LanriNo.WebApi.Library.Commands
{
    public class MotionEmergencyCommand : CommandBase
    {
        public const string NAME = "motion_emergency";
        public MotionEmergencyCommand() : base(NAME)
        {
        }
    }
}
