/*
 * A button that interrupts the current context of a resolved instruction machine. It can then
 * start a follow-up instruction block. The context to interrupt comes from an optional string
 * binding.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Assertions;

namespace ZALVETIA.InstructionMachine
{
	public class InterruptCurrentBlockManuallyButton : CSButton
	{
		[SerializeField] string opt_interruptionContextName = "_";

		[Injected] InstructionMachine instructionMachine;
		[SerializeField] string instructionMachineName;
		[Injected] IBinding<string> opt_interruptionContext;
		[SerializeField] string startSequenceAfterInterrupt;

		protected override IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll
			(
				base.AwakeEx(),
				GetService(out instructionMachine, instructionMachineName),
				TryGetService(out opt_interruptionContext, opt_interruptionContextName, false)
			);
		}

		protected override void OnClicked()
		{
			// Without a binding, the empty string is used as the context.
			var ic = opt_interruptionContext == null ? "" : opt_interruptionContext.Data;
			instructionMachine.InterruptCurrentContext(ic);

			// The follow-up block starts only after the interrupt call has returned, and it is
			// skipped when no name is set.
			if (!string.IsNullOrWhiteSpace(startSequenceAfterInterrupt))
				instructionMachine.ExecuteInstructionBlock(startSequenceAfterInterrupt);
		}
	}
}
