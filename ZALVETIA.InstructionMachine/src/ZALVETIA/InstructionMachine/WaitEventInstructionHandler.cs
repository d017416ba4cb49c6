/*
 * Waits until a named instruction event fires or an optional timeout runs out; both cases succeed.
 * The state is checked once per Task.Yield. Cancellation makes the request fail. The event
 * subscription is removed in finally on every exit path.
 */
using System.Globalization;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
	public class WaitEventInstructionHandler : AInstructionHandler
	{
		protected internal override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
		{
			// Parameter 1 is a timeout in seconds with no thousands separators: "2.5" works, while
			// "1,000" or a missing value means no timeout.
			if (instruction.parameters.Length < 2 || !float.TryParse(instruction.parameters[1], NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var timeout))
			{
				timeout = -1;
			}

			var eventFired = false;

			void onFired(string eventName)
			{
				// The comparison is case-sensitive, so "Open" does not match "open".
				if (instruction.parameters[0].Equals(eventName, System.StringComparison.InvariantCulture))
				{
					eventFired = true;
				}
			}

			// Only an exact -1 turns the timeout off. Another negative value such as "-2" succeeds
			// on the first check.
			var useTimeout = timeout != -1;

			bool timedOut()
			{
				if (!useTimeout)
					return false;

				// For example, with a timeout of 0.5 and a deltaTime of 0.2 per check, the
				// remaining time goes 0.3, 0.1, -0.1, so the third check succeeds.
				timeout -= Time.deltaTime;
				return timeout <= 0;
			}

			InstructionMachine.InstructionEventFired += onFired;

			try
			{
				while (!request.CancellationToken.IsCancellationRequested)
				{
					if (eventFired || timedOut())
					{
						request.Result = CallResult.Succeeded;
						return;
					}

					await Task.Yield();
				}

				request.Result = CallResult.Failed;
			}
			finally
			{
				InstructionMachine.InstructionEventFired -= onFired;
			}
		}
	}
}
