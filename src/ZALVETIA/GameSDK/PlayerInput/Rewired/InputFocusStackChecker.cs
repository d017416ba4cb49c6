/*
 * Abstract base that calls Activate while the active InputFocusStack has one of the listed focuser
 * names, and DeActivate once it no longer does. During awake it can add the injected stack's own
 * name to that list. On enable it subscribes to ActiveFocusStackChanged and evaluates the current
 * stack at once. On disable it unsubscribes and forces the inactive state.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
	public abstract class InputFocusStackChecker : InitializationBehaviour
	{
		[SerializeField]
		bool useInjectedInputFocusStack = true;
		[SerializeField]
		List<string> inputFocusStacksNames = new List<string>();
		public List<string> InputFocusStackNames { get { return inputFocusStacksNames; } }

		bool active;
		/// <summary>
		/// The setter calls Activate or DeActivate only on a real change, so repeated evaluations
		/// with the same result do nothing.
		/// </summary>
		protected bool Active
		{
			get
			{
				return active;
			}
			set
			{
				if(active == value)
				{
					return;
				}
				active = value;
				if (active)
				{
					Activate();
				} else {
					DeActivate();
				}
			}
		}

		protected abstract void Activate();
		protected abstract void DeActivate();

		protected override IEnumerable AwakeEx()
		{
			yield return base.AwakeEx();

			if (useInjectedInputFocusStack)
			{
				InputFocusStack injectedFocusStack;
				yield return GetService<InputFocusStack>(out injectedFocusStack);
				
				// The name is added to the serialized list; an entry that is already there only
				// duplicates a Contains match.
				inputFocusStacksNames.Add(injectedFocusStack.FocuserName);
			}
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();

			InputFocusStack.ActiveFocusStackChanged += InputFocusStack_Base_ActiveFocusStackChanged;
			// Evaluates the stack that is already active, since the event only reports later
			// changes.
			InputFocusStack_Base_ActiveFocusStackChanged(InputFocusStack.ActiveStack);
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();
			
			InputFocusStack.ActiveFocusStackChanged -= InputFocusStack_Base_ActiveFocusStackChanged;
			// Calls DeActivate if currently active, so subclasses are torn down on disable even
			// without a stack change.
			Active = false;
		}

		private void InputFocusStack_Base_ActiveFocusStackChanged(InputFocusStack activeStack)
		{
			Active = activeStack != null && inputFocusStacksNames.Contains(activeStack.FocuserName);
		}
		
	}
}
