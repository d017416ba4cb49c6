/*
 * Button that presses only after the player releases a random sequence of allowed button actions.
 * Activate switches handling to DummyAction, resets the count, listens to ButtonJustReleased and
 * picks the first expected action. Each allowed release raises the count if it matches the
 * expected action and resets it otherwise; a new random action is then picked. Pressed is called
 * when the count reaches controllerPatternLength.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using Rewired;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
	public class RewiredButton_ConfirmationPattern : RewiredButton
	{
		[SerializeField]
		int controllerPatternLength = 3;

		[SerializeField]
		List<string> allowedButtonActions = new List<string>() {"Submit"};
		
		/// <summary>
		/// Every assignment calls SetChanged, so listeners such as the pattern state visibility can
		/// update.
		/// </summary>
		int _controllerPatternPerformedCount;
		public int ControllerPatternPerformedCount
		{
			get
			{
				return _controllerPatternPerformedCount;
			}
			private set
			{
				_controllerPatternPerformedCount = value;
				SetChanged();
			}
		}

		protected override IEnumerable AwakeEx()
		{
			// Set before base.AwakeEx runs.
			autoPerformOnSelect = false;
			yield return base.AwakeEx();
		}

		int lastActionFrameCount = -1;
		protected void PerformPatternAction(InputActionEventData obj)
		{
			// Releases of actions outside the allowed list are ignored and do not reset the count.
			if(!allowedButtonActions.Contains(obj.actionName))
			{
				return;
			}
			
			// At most one release counts per frame, so two allowed actions released in the same
			// frame count once.
			if (lastActionFrameCount == Time.frameCount)
			{
				return;
			}
			lastActionFrameCount = Time.frameCount;
			
			if (obj.actionName == Action)
			{
				ControllerPatternPerformedCount++;
				// Example with length 3: the third correct release calls Pressed. The count is not
				// reset here, so a fourth correct release calls Pressed again.
				if (ControllerPatternPerformedCount >= controllerPatternLength)
				{
					Pressed();
				}
			}
			
			else
			{
				// A wrong allowed action restarts the pattern from zero.
				ControllerPatternPerformedCount = 0;
			}
			
			SetNextButtonEvent();
		}

		protected override bool GetIsInteractable()
		{
			if (!base.GetIsInteractable())
			{
				return false;
			}

			// The button is interactable only if every allowed action is enabled in the controller
			// map handler.
			for (int i = 0; i < allowedButtonActions.Count; i++)
			{
				if (!RewiredControllerMapHandler.instance.ActionEnabled(allowedButtonActions[i]))
				{
					return false;
				}
			}

			return true;
		}

		void SetNextButtonEvent()
		{
			// A random pick may repeat the previous action.
			_action = allowedButtonActions.TakeRandom();
			SetChanged();
		}
		
		protected override void Activate()
		{
			// Set before base.Activate runs.
			_handling = HandlingEnum.DummyAction;
			
			base.Activate();

			ControllerPatternPerformedCount = 0;

			player.AddInputEventDelegate(
				PerformPatternAction, 
				UpdateLoopType.Update, 
				InputActionEventType.ButtonJustReleased);
			
			SetNextButtonEvent();
		}
		
		protected override void DeActivate()
		{
			base.DeActivate();

			// Removed with the same arguments it was added with.
			player.RemoveInputEventDelegate(
				PerformPatternAction, 
				UpdateLoopType.Update, 
				InputActionEventType.ButtonJustReleased);
		}
	}
}
