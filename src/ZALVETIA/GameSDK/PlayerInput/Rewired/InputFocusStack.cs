using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using Rewired;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
	/// <summary>
	/// a "last focuser sets the rewired map" stack
	/// </summary>
	public class InputFocusStack : InitializationBehaviour
	{
		[SerializeField]
		string _focuserName = "<FocuserName>";
		[SerializeField]
		protected string rewiredControllerMap = "Menu";
		
		public static List<InputFocusStack> inputFocuser = new List<InputFocusStack>();

		static InputFocusStack _activeStack;
		public static InputFocusStack ActiveStack
		{
			get
			{
				return _activeStack;
			}
			set
			{
				if (_activeStack == value)
				{
					return;
				}

				_activeStack = value;
				if (ActiveFocusStackChanged != null)
				{
					ActiveFocusStackChanged(value);
				}
			}
		}

		public static event Action<InputFocusStack> ActiveFocusStackChanged;
		
		public string FocuserName
		{
			get
			{
				return _focuserName;
			}
		}

		bool _hasFocus;
		public bool HasFocus
		{
			get
			{
				return _hasFocus;
			}
			private set
			{
				if (value == _hasFocus)
				{
					return;
				}
				_hasFocus = value;
				SetChanged();
			}
		}
		
		/// <summary>
		/// override this if you want custom work when the stack gets the focus
		/// </summary>
		protected virtual void OnFocus()
		{
			
		}

		/// <summary>
		/// override this if you want custom work when the stack loses the focus
		/// </summary>
		protected virtual void OnUnFocus()
		{
			
		}

		/// <summary>
		/// Maps are switched before ActiveStack changes, so ActiveFocusStackChanged listeners
		/// already see the new map.
		/// </summary>
		void Focus()
		{
			RewiredControllerMapHandler.SetControllerMaps(rewiredControllerMap);
			HasFocus = true;
			OnFocus();
			ActiveStack = this;
		}
		void UnFocus()
		{
			HasFocus = false;
			if (ActiveStack == this) {
				ActiveStack = null;
			}
			OnUnFocus();
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			
			// The newest enabled stack takes focus, and the one under it loses focus only after
			// that.
			InputFocusStack previousStackObject = inputFocuser.Count > 0 ? inputFocuser.Last() : null;
			inputFocuser.Add(this);
			
			Focus();

			if (previousStackObject == null)
			{
				return;
			}
			
			previousStackObject.UnFocus();
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();

			// Removing the top stack gives focus back to the new top. A middle stack leaving only
			// unfocuses itself.
			inputFocuser.Remove(this);

			if (inputFocuser.Count != 0 &&
			    !inputFocuser.Last().HasFocus)
			{
				inputFocuser.Last().Focus();
			}
			
			if (!HasFocus)
			{
				return;
			}
			
			UnFocus();
		}

		/// <summary>
		/// Get the rewired control map from the first stack-element with FocuserName in the provided list
		/// </summary>
		/// <param name="stackNames"></param>
		/// <returns></returns>
		public static string GetFirstMatchingStackControllerMap(List<string> stackNames)
		{
			// Searches from the top of the stack down, so the most recent match wins. Returns null
			// when no name matches.
			for (int i = inputFocuser.Count - 1; i >= 0; i--)
			{
				InputFocusStack stack = inputFocuser[i];

				if (!stackNames.Contains(stack.FocuserName))
				{
					continue;
				}
				
				return stack.rewiredControllerMap;
			}

			return null;
		}
	}
}
