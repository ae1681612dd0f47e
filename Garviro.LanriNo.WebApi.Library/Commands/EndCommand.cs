/*
 * Declares the command named "end_monitoring", with no fields beyond CommandBase.
 */
namespace Garviro.LanriNo.WebApi.Library.Commands
{
    public class EndCommand : CommandBase
    {
        public const string NAME = "end_monitoring";
        public EndCommand() : base(NAME)
        {
        }
    }
}
