/*
 * Makes a Unity AsyncOperation awaitable. GetAwaiter wraps the operation in a struct awaiter, and
 * the awaiting code first checks IsCompleted. When that is false, it hands its continuation to
 * OnCompleted. GetResult returns nothing, so awaiting only waits for isDone.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public static class AsyncOperationExtensions
    {
        public readonly struct AsyncOperationAwaiter : INotifyCompletion
        {
            private readonly AsyncOperation _operation;

            public AsyncOperationAwaiter(AsyncOperation operation)
            {
                _operation = operation;
            }

            public bool IsCompleted => _operation.isDone;

            public void GetResult() { }

            public void OnCompleted(Action continuation)
            {
                // Runs the continuation synchronously when the operation is already done, rather
                // than subscribing to completed.
                if (IsCompleted)
                {
                    continuation();
                    return;
                }

                _operation.completed += op =>
                {
                    continuation?.Invoke();
                };
            }
        }

        public static AsyncOperationAwaiter GetAwaiter(this AsyncOperation operation)
        {
            return new AsyncOperationAwaiter(operation);
        }
    }
}
