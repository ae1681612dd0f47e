/*
 * Declares the command named "get_user_info", adding nothing to CommandBase.
 */
namespace Garviro.LanriNo.WebApi.Library.Commands
{
    public class GetUserInfoCommand : CommandBase
    {
        public const string NAME = "get_user_info";
        public GetUserInfoCommand() : base(NAME)
        {
        }
    }
}
