/*
 * Declares the command named "get_user_name", adding nothing to CommandBase.
 */
namespace Garviro.LanriNo.WebApi.Library.Commands
{
    public class GetUserNameCommand : CommandBase
    {
        public const string NAME = "get_user_name";
        public GetUserNameCommand() : base(NAME)
        {
        }
    }
}
