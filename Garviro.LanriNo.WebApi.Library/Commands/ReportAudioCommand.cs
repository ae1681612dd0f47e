/*
 * Declares the "report_audio" command; audio travels in the inherited AudioData and AudioType.
 */
namespace Garviro.LanriNo.WebApi.Library.Commands
{
    public class ReportAudioCommand : CommandBase
    {
        public const string NAME = "report_audio";
        public ReportAudioCommand() : base(NAME)
        {
        }
    }
}
