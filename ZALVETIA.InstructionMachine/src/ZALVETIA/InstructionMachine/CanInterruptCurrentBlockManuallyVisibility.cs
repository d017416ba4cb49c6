/*
 * Shows a UI element only while the resolved instruction machine reports that its current context
 * can be interrupted. It uses the same lookup and update steps as the interactability variant.
 * Visibility is re-evaluated on service changes and on InterruptContextChanged, and the event is
 * subscribed only while the component is enabled.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
	public class CanInterruptCurrentBlockManuallyVisibility : Visibility
	{
		[SerializeField] string opt_interruptionContextName = "_";

		[Injected] InstructionMachine instructionMachine;
		[SerializeField] string instructionMachineName;
		[Injected] IBinding<string> opt_interruptionContext;

		protected override IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll
			(
				base.AwakeEx(),
				TryGetService(out opt_interruptionContext, opt_interruptionContextName, false),
				GetService(out instructionMachine, instructionMachineName)
			);
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			instructionMachine.InterruptContextChanged += InstructionMachine_InterruptContextChanged;
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();
			instructionMachine.InterruptContextChanged -= InstructionMachine_InterruptContextChanged;
		}

		protected override void OnServiceChanged()
		{
			base.OnServiceChanged();
			UpdateVisibility();
		}

		void InstructionMachine_InterruptContextChanged()
		{
			UpdateVisibility();
		}

		void UpdateVisibility()
		{
			// A missing optional binding makes the check use the empty string as the context.
			var ic = opt_interruptionContext == null ? "" : opt_interruptionContext.Data;
			SetVisible(instructionMachine.CanInterruptCurrentContext(ic));
		}
	}
}
