/*
 * An item reported through reporter T, which takes the response and exposes a reporting status and
 * a reset.
 */
namespace ZALVETIA.Essentials.Reportable
{
    public interface IBackendReportable<T> where T : IBackendReporter
    {
        bool IsReporting { get; }
        void Report(T reporter, Response_Report response);
        void Reset();
    }
}
