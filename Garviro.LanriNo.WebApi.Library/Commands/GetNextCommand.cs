/*
 * Declares the "get_next" command, marked obsolete so callers get a warning pointing them to
 * GetUserInfoCommand.
 */
using System;

namespace Garviro.LanriNo.WebApi.Library.Commands
{
    [Obsolete("Should use GetUserInfoCommand instead")]
    public class GetNextCommand : CommandBase
    {
        public const string NAME = "get_next";
        public GetNextCommand() : base(NAME)
        {
        }
    }
}
