/*
 * Declares the "report_data" command with one Data string. The constructor that takes data
 * HTML-encodes it, so "<b>" is stored as "&lt;b&gt;". The Data setter stores text unchanged.
 */
using System.Net;

namespace Garviro.LanriNo.WebApi.Library.Commands
{
    public class ReportDataCommand : CommandBase
    {
        public const string NAME = "report_data";

        public ReportDataCommand() : base(NAME)
        {
            Data = string.Empty;
        }

        public ReportDataCommand(string data) : base (NAME)
        {
            Data = WebUtility.HtmlEncode(data);
        }

        public string Data { get; set; }
    }
}
