/*
 * Extension methods on Unity's Animator that find a parameter by name and set it from a string,
 * parsing the text according to the parameter's declared type. SetParameter looks the parameter up
 * through GetParameter, parses the text with the matching TryParse and calls the matching Animator
 * setter. A missing parameter or unparsable text is reported through the optional handler and
 * returns false rather than throwing.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
	public static class AnimatorHelper
	{
		/// <summary>
		/// Receives a readable reason each time SetParameter returns false; it is never invoked on
		/// success.
		/// </summary>
		public delegate void SetParameterFailedHandler(string error);

		/// <summary>
		/// Sets the animator parameter from its string representation.
		/// </summary>
		/// <returns>True if the parameter was found and its value could be parsed, otherwise false.</returns>
		/// <param name="animator">Animator.</param>
		/// <param name="parameterName">Parameter name.</param>
		public static bool SetParameter(this Animator animator, string parameterName, string parameterValue, SetParameterFailedHandler setParameterFailedHandler = null)
		{
			AnimatorControllerParameter parameter = animator.GetParameter(parameterName);
			if(parameter == null)
			{
				if(setParameterFailedHandler != null)
				{
					setParameterFailedHandler("Could not find parameter with name " + parameterName);
				}
				return false;
			}

			// The parameter's own type decides how the text is read, so the same "1" works for an
			// Int but fails for a Bool, because bool.TryParse accepts only "true" or "false" in
			// any letter case.
			switch (parameter.type) 
			{
			case AnimatorControllerParameterType.Float:
				{
					float newFloatValue;
					if(!float.TryParse(parameterValue, out newFloatValue))
					{
						if(setParameterFailedHandler != null)
						{
							setParameterFailedHandler("Could not parse float " + StringHelper.Quoted(parameterValue));
						}
						return false;
					}
					animator.SetFloat(parameter.name, newFloatValue);
				}
				break;
			case AnimatorControllerParameterType.Int:
				{
					int newIntValue;
					if(!int.TryParse(parameterValue, out newIntValue))
					{
						if(setParameterFailedHandler != null)
						{
							setParameterFailedHandler("Could not parse integer " + StringHelper.Quoted(parameterValue));
						}
						return false;
					}
					animator.SetInteger(parameter.name, newIntValue);
				}
				break;
			case AnimatorControllerParameterType.Bool:
				{
					bool newBoolValue;
					if(!bool.TryParse(parameterValue, out newBoolValue))
					{
						if(setParameterFailedHandler != null)
						{
							setParameterFailedHandler("Could not parse bool " + StringHelper.Quoted(parameterValue));
						}
						return false;
					}
					animator.SetBool(parameter.name, newBoolValue);
				}
				break;
			// Triggers take bool text: "true" fires the trigger and "false" clears a trigger that
			// is still pending.
			case AnimatorControllerParameterType.Trigger:
				{
					bool newBoolValue;
					if(!bool.TryParse(parameterValue, out newBoolValue))
					{
						if(setParameterFailedHandler != null)
						{
							setParameterFailedHandler("Could not parse bool " + StringHelper.Quoted(parameterValue));
						}
						return false;
					}
					if(newBoolValue)
					{
						animator.SetTrigger(parameter.name);
					}
					else
					{
						animator.ResetTrigger(parameter.name);
					}
				}
				break;
			}
			return true;
		}

		/// <summary>
		/// Gets the animator parameter.
		/// </summary>
		/// <returns>The animator parameter or null if no parameter with the given name could be found.</returns>
		/// <param name="animator">Animator.</param>
		/// <param name="parameterName">Parameter name.</param>
		public static AnimatorControllerParameter GetParameter(this Animator animator, string parameterName)
		{
			// Linear scan with exact, case-sensitive name comparison; the first match wins, and an
			// animator with zero parameters or no match yields null.
			for(int i = 0; i < animator.parameterCount; ++i)
			{
				AnimatorControllerParameter parameter = animator.GetParameter(i);
				if(parameter.name == parameterName)
				{
					return parameter;
				}
			}
			return null;
		}
	}
}
