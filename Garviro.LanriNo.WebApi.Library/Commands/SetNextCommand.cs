/*
 * Declares the "set_next" command, which carries a Time string. Time is stored exactly as passed,
 * with no format check, or left empty by the parameterless constructor.
 */
namespace Garviro.LanriNo.WebApi.Library.Commands
{
    public class SetNextCommand : CommandBase
    {
        public const string NAME = "set_next";
        public SetNextCommand() : base(NAME)
        {
            Name = NAME;
            Time = string.Empty;
        }

        public SetNextCommand(string time) : base (NAME)
        {
            Name = NAME;
            Time = time;
        }

        public string Time { get; set; }
    }
}
