/*
 * Declares the command named "ok", with no fields beyond CommandBase.
 */
namespace Garviro.LanriNo.WebApi.Library.Commands
{
    public class OkCommand : CommandBase
    {
        public const string NAME = "ok";
        public OkCommand() : base(NAME)
        {
        }
    }
}
