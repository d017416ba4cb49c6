/*
 * Waits for one of several instruction events and then jumps to the label paired with it. Each
 * parameter is written as "event:label". The first matching event wins, and later events are
 * ignored. The line pointer is then moved to that label in the current block and the request
 * succeeds. An unknown label or cancellation leads to Failed, and the finally block removes the
 * subscription.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Assertions;

namespace ZALVETIA.InstructionMachine
{
	public class WaitSwitchEventInstructionHandler : AInstructionHandler
	{
		/// <summary>
		/// An event-to-label pair. The default value has a null name and so is not Valid, which
		/// marks "no event yet".
		/// </summary>
		struct Routing
		{
			public string name;
			public string label;
			public static Routing Default { get; } = new Routing();
			public bool Valid => !string.IsNullOrWhiteSpace(name);
		}

		static readonly char[] Colon = { ':' };

		protected internal override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
		{
			var routings = new List<Routing>();

			foreach (var pair in instruction.parameters)
			{
				// Empty pieces are dropped, so "done::end" gives name "done" and label "end". In
				// "a:b:c", only "b" is used as the label.
				var pairSplit = pair.Split(Colon, System.StringSplitOptions.RemoveEmptyEntries);
				routings.Add
				(
					new Routing
					{
						name = pairSplit[0],
						label = pairSplit[1]
					}
				);
			}

			var firedEventRouting = Routing.Default;

			void onFired(string eventName)
			{
				// Once an event has matched, later events cannot change the chosen routing.
				if (firedEventRouting.Valid)
					return;

				// Event names match regardless of case. An event with no matching entry yields the
				// default routing, so waiting goes on.
				firedEventRouting = routings.FirstOrDefault(x => x.name.Equals(eventName, System.StringComparison.InvariantCultureIgnoreCase));
			}

			try
			{
				InstructionMachine.InstructionEventFired += onFired;

				while (!request.CancellationToken.IsCancellationRequested)
				{
					if (firedEventRouting.Valid)
					{
						// GetLineNumberByLabel looks up the label in the current block; the line
						// pointer changes only when it succeeds.
						if (!context.InstructionBlock.GetLineNumberByLabel(firedEventRouting.label, out var ln))
						{
							CSDebug.LogError("Label " + firedEventRouting.label.Quoted() + " not found in instructionBlock " + context.InstructionBlock.name.Quoted(), this);
							request.Result = CallResult.Failed;
							return;
						}

						context.Line = ln;
						request.Result = CallResult.Succeeded;
						return;
					}

					await Task.Yield();
				}
			}
			finally
			{
				// A result still pending here means the loop ended through cancellation or an
				// exception, so it is reported as a failure.
				if (request.Result == CallResult.Pending)
					request.Result = CallResult.Failed;

				InstructionMachine.InstructionEventFired -= onFired;
			}
		}
	}
}
