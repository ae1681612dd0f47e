using SafetyApp.Core.Reports;

namespace SafetyApp.Core.Services
{
    public interface IReportService
    {
        /// <summary>
        /// Keeps the report for the message page that sends it.
        /// </summary>
        void StoreReport(IReport report);
    }
}
