/*
 * Sends reports to a backend per reporter type, retrying later instead of failing. Report sends at
 * once when the reporter can report and the item is not already reporting; otherwise, or when the
 * response is an error that allows a retry, the item is queued once. A background loop started by
 * the first Report re-submits all queued items every ReportRetryQueueDelay seconds, or every
 * second when that delay is not positive. Reset cancels that loop and clears the queue and stored
 * reporter.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Essentials.Reportable
{
    public class Response_Report : Response
    {
        /// <summary>
        /// Errors are retried unless the reporting code sets this to false.
        /// </summary>
        public bool CanRetry {get; set;} = true; // default retry if not handled in advanced implementation
    }

    public static class ReportQueue<T> where T : IBackendReporter
    {
        private static T                    reporter = default;
        private static CancellationTokenSource cts = null;
        private static Queue<IBackendReportable<T>> reportQueue = new Queue<IBackendReportable<T>>();

        public static async void Report(T reporter, IBackendReportable<T> reportable)
        {
            // The first reporter is kept for the retry loop, while this call still checks and uses
            // the reporter it was given.
            if (ReportQueue<T>.reporter == null) ReportQueue<T>.reporter = reporter;

            if (ReportQueue<T>.cts == null)
            {
                ReportQueue<T>.cts = new CancellationTokenSource();
                // The loop is not awaited and runs on its own until its token is cancelled.
                RunDelayedQueue(ReportQueue<T>.cts);
            }

            if (!reporter.CanReport || reportable.IsReporting)
            {
                // Contains keeps an item from being queued twice, so it is resent once per retry
                // pass.
                if (!reportQueue.Contains(reportable))
                {
                    reportQueue.Enqueue(reportable);
                }
                return;
            }

            var response = new Response_Report();
            reportable.Report(reporter, response);
            await response;

            if (response.Result == CallResult.Error && response.CanRetry)
            {
                if (!reportQueue.Contains(reportable))
                {
                    reportQueue.Enqueue(reportable);
                }
            }
        }

        public static void Reset()
        {
            cts?.Cancel();
            cts = null;
            reportQueue.Clear();
            reporter = default(T);
        }

        /// <summary>
        /// The loop keeps its own token source, so after Reset starts a new one the old loop still
        /// sees its own cancellation and ends.
        /// </summary>
        private static async void RunDelayedQueue(CancellationTokenSource cts)
        {
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    float retryDelay = reporter.ReportRetryQueueDelay;
                    if (retryDelay > 0f)
                    {
                        // Example: a delay of 2.5 seconds waits 2500 ms.
                        await Task.Delay((int)(retryDelay * 1000f), cts.Token);
                    }
                    else
                    {
                        await Task.Delay(1000, cts.Token);
                    }

                    if (cts.IsCancellationRequested)
                    {
                        // make absolutely sure that we are allowed to do this
                        break;
                    }
                }
                catch (TaskCanceledException)
                {
                    break;
                }

                // Only the items present now are handled; items that Report puts back during this
                // pass wait for the next pass instead of looping forever.
                var count = reportQueue.Count;
                for (int i = 0; i < count; i++)
                {
                    IBackendReportable<T> reportable = reportQueue.Dequeue();
                    Report(reporter, reportable);
                }
            }
        }
    }
}
