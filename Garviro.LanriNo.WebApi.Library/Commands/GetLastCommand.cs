/*
 * Declares the "get_last" command, marked obsolete so callers get a warning pointing them to
 * GetUserInfoCommand.
 */
using System;

namespace Garviro.LanriNo.WebApi.Library.Commands
{
    [Obsolete("Should use GetUserInfoCommand instead")]
    public class GetLastCommand : CommandBase
    {
        public const string NAME = "get_last";
        public GetLastCommand() : base(NAME)
        {
        }
    }
}
