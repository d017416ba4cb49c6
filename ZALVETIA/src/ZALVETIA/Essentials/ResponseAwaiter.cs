/*
 * Awaiter that lets code await a Response until its Result leaves CallResult.None. OnCompleted
 * runs the continuation at once if the response is null or done; otherwise it subscribes a
 * one-shot ResultChanged handler that unsubscribes itself and resumes on the captured
 * synchronization context when called from a different one.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;

namespace ZALVETIA.Essentials
{
public struct ResponseAwaiter : INotifyCompletion
{
	private readonly Response response;

	public ResponseAwaiter(Response response)
	{
		this.response = response;
	}

	public bool IsCompleted
	{
		get
		{
			return this.response.Result != CallResult.None;
		}
	}

	/// <summary>
	/// Yields no value; awaiting code reads Result from the response itself.
	/// </summary>
	public void GetResult()
	{
	}

	public void OnCompleted(Action continuation)
	{
		Response response = this.response;
		if (response == null || this.IsCompleted)
		{
			continuation();
			return;
		}

		// Capture the current synchronization context.

		SynchronizationContext capturedContext = SynchronizationContext.Current;

		Action<CallResult> onResultChanged = null;
		// Declared first and assigned afterwards so the lambda can refer to itself when it
		// unsubscribes.
		onResultChanged = result =>
		{
			if (result == CallResult.None)
			{
				return;
			}

			response.ResultChanged -= onResultChanged;

			// A result raised on another thread is posted back to the context the await started
			// on, such as Unity's main thread.
			if (capturedContext != null && 
					SynchronizationContext.Current != capturedContext)
			{
				capturedContext.Post(_ => continuation(), null);
			}
			else
			{
				continuation();
			}
		};
		response.ResultChanged += onResultChanged;
	}
}
}
