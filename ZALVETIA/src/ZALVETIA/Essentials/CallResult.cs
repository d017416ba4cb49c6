/*
 * Three outcomes of a call (still working, succeeded or failed), with many alias names mapped onto
 * those three values.
 */
namespace ZALVETIA.Essentials
{
    public enum CallResult
    {
        /// <summary>
        /// Value 0, so an unset or default CallResult reads as Working.
        /// </summary>
        Working,
        Ok,
        Error,

        // Other names callers use for the same three results.
        None = Working, NONE = Working, Undefined = Working, NotSet = Working, Unknown = Working, neutral = Working, NotHandled = Working,
        Postponed = Working, Pending = Working, PENDING = Working, Processing = Working, IN_PROGRESS = Working, inProgress = Working, INCOMPLETE = Working,
        OK = Ok, Success = Ok, SUCCESS = Ok, success = Ok, Succeeded = Ok, SUCCEEDED = Ok, COMPLETE = Ok, Passed = Ok, finished = Ok, Done = Ok,
        error = Error, ERROR = Error, Failed = Error, FAILED = Error, Failure = Error, FAILURE = Error, NOT_OK = Error, noSuccess = Error,
        ERROR_INTERNAL = Error, ERROR_SERVER = Error, CallErrorNonRecoverable = Error, NotImplemented = Error, NOT_SUPPORTED = Error,
        /// <summary>
        /// Cancelled and aborted calls count as Error rather than as a separate outcome.
        /// </summary>
        Cancelled = Error, Aborted = Error, Abort = Error
    }
}
