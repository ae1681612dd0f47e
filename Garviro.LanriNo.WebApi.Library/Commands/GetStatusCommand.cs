/*
 * Declares the "get_status" command, marked obsolete so that any use raises a compiler warning
 * pointing to GetUserInfoCommand.
 */
using System;

namespace Garviro.LanriNo.WebApi.Library.Commands
{
    [Obsolete("Should use GetUserInfoCommand instead")]
    public class GetStatusCommand : CommandBase
    {
        public const string NAME = "get_status";
        public GetStatusCommand() : base(NAME)
        {
        }
    }
}
