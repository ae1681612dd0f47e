/*
 * Declares the "report_video" command; video travels in the inherited VideoData and VideoType.
 */
namespace Garviro.LanriNo.WebApi.Library.Commands
{
    public class ReportVideoCommand : CommandBase
    {
        public const string NAME = "report_video";
        public ReportVideoCommand() : base(NAME)
        {
        }
    }
}
