/*
 * Declares the command whose Name is "emergency", adding nothing to CommandBase.
 */
namespace Garviro.LanriNo.WebApi.Library.Commands
{
    public class EmergencyCommand : CommandBase
    {
        public const string NAME = "emergency";
        public EmergencyCommand() : base(NAME)
        {
        }
    }
}
