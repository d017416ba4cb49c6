/*
 * Base for handlers that write a value into a RootBinding<T>. The binding is looked up by name the
 * first time it is needed. It can also be put back to default(T) when the machine that ran the
 * instruction ends.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
	public abstract class ABindingInstructionHandler<T> : AInstructionHandler
	{
		[SerializeField] bool resetToDefaultOnInstructionBlockEnded;
		[Injected] RootBinding<T> rootBinding;
		[SerializeField] string rootBindingName;

		protected RootBinding<T> RootBinding
		{
			get
			{
				// Resolves lazily on first access, so the injected field may still be empty when
				// the handler is created.
				if (rootBinding.IsNull())
					Injection.Get(out rootBinding, this, rootBindingName, false);
				return rootBinding;
			}
		}

		protected void RegisterBindingReset(InstructionMachine instructionMachine)
		{
			if (resetToDefaultOnInstructionBlockEnded)
			{
				instructionMachine.Ended += OnEnded;
			}

			void OnEnded(InstructionMachine machine, bool succeeded)
			{
				// Unsubscribing first makes each registration fire only once. Each Execute call
				// adds its own registration.
				instructionMachine.Ended -= OnEnded;
				RootBinding.SetImmediate(default);
			}
		}
	}
}
