/*
 * A reporter that states whether it can report and gives its retry queue delay.
 */
namespace ZALVETIA.Essentials.Reportable
{
    public interface IBackendReporter
    {
        bool CanReport { get; }
        float ReportRetryQueueDelay { get; }
    }
}
