/*
 * Holds a call's result, raises ResultChanged when it changes, and can be awaited through
 * ResponseAwaiter; Cancel turns a call still in Processing into Error.
 */
using System;

namespace ZALVETIA.Essentials {
    public class Response {
        CallResult _result;

        public event Action<CallResult> ResultChanged;
        public CallResult Result {
            get => _result;
            set {
                if (_result == value) { return; }
                _result = value;
                if (value == CallResult.Processing) {
                    // Entering Processing drops all earlier handlers, so nobody is notified of
                    // that change and only handlers added afterwards hear later results.
                    ResultChanged = null;
                }
                ResultChanged?.Invoke(_result);
            }
        }
        public ResponseAwaiter GetAwaiter() {
            return new ResponseAwaiter(this);
        }
        public void Cancel() {
            if (Result == CallResult.Processing) {
                Result = CallResult.Error;
            }
        }
    }
}
