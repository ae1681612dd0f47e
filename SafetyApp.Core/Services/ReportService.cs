/*
 * Hands the given report to both the voice-message and text-message view models, resolved from
 * SimpleIoc, so either screen works on the same report.
 */
using SafetyApp.Core.Reports;
using GalaSoft.MvvmLight.Ioc;
using SafetyApp.Core.ViewModels;

namespace SafetyApp.Core.Services
{
    public class ReportService : IReportService
    {
        public void StoreReport(IReport report)
        {
            var voiceMessageVM = SimpleIoc.Default.GetInstance<VoiceMessageViewModel>();
            var textMessageVM = SimpleIoc.Default.GetInstance<TextMessageViewModel>();

            voiceMessageVM.Report = report;
            textMessageVM.Report = report;
        }
    }
}
