/*
 * Makes a UI element interactable only while the resolved instruction machine reports that its
 * current context can be interrupted. The machine and an optional string binding are resolved
 * during Awake. The check runs again whenever the services change and whenever the machine raises
 * InterruptContextChanged. That event is subscribed only while the component is enabled.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Assertions;

namespace ZALVETIA.InstructionMachine
{
	public class CanInterruptCurrentBlockManuallyInteractability : Interactability
	{
		[SerializeField] string opt_interruptionContextName = "_";

		[Injected] InstructionMachine instructionMachine;
		[SerializeField] string instructionMachineName;
		[Injected] IBinding<string> opt_interruptionContext;

		protected override IEnumerable AwakeEx()
		{
			// The interruption context binding is optional: TryGetService may leave it null, but
			// the machine itself is required.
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
			UpdateInteractability();
		}

		void InstructionMachine_InterruptContextChanged()
		{
			UpdateInteractability();
		}

		void UpdateInteractability()
		{
			// Without a binding, the empty string is passed as the context to check against.
			var ic = opt_interruptionContext == null ? "" : opt_interruptionContext.Data;
			SetInteractable(instructionMachine.CanInterruptCurrentContext(ic));
		}
	}
}
