/*
 * Branches a running instruction block on the value of a float RootBinding found on a point of
 * interest. The POI is named by parameter 0, or comes from the SelectedPointOfInterest binding
 * when that is empty. Parameter 1 optionally names a child transform and parameter 2 names the
 * binding. Each later parameter is a "condition:label" pair, and GotoLabel moves the context's
 * line to the first label whose condition holds.
 */
using System.Linq;
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;

public class PoiFloatBindingValueForkInstructionHandler : AInstructionHandler
{
	private static readonly char[] Colon = new[] { ':' };
	private const string selectedPointOfInterestBindingName = "SelectedPointOfInterest";

	protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
	{
		try
		{
			var poiName = instruction.parameters?[0];

			PointOfInterest poi = null;
			if (string.IsNullOrEmpty(poiName))
			{
				poi = Injection.Get<IBinding<PointOfInterest>>(this, selectedPointOfInterestBindingName).Data;
			}
			else
			{
				poi = Registry<PointOfInterest>.Elements.FirstOrDefault(x => x.Name == poiName);
			}

			if (poi == null)
			{
				CSDebug.LogError("No Poi selected!", this);
				return;
			}

			var target = poi.transform;
			if (instruction.parameters.Length > 1 && !string.IsNullOrEmpty(instruction.parameters[1]))
				target = poi.transform.Find(instruction.parameters[1], true);

			var injectName = instruction.parameters[2];

			var binding = Injection.Get<RootBinding<float>>(target, injectName);
			if (binding == null)
			{
				CSDebug.LogError("RootBinding<float> with injectName " + StringHelper.Quoted(injectName) + " not found on selectedPointOfInterest", this);
				return;
			}

			var value = binding.Data;

			// first, check if there´s a value , separated by a colon
			// then, depending on the value, we will compare differently
			//   number => equal
			//   >number => greater than
			//   <number => lower than
			//   <=number => lower than/equal
			//   >=number => greater than/equal
			// If we have a match, we jump to the label after the colon

			string defaultLabel = null;

			// Pairs are tested in order and the first match wins. With value 5 and pairs "<3:low",
			// ">=5:high", "5:five", the first fails and the second jumps to high. A "[default]"
			// pair can appear anywhere and is matched case-insensitively. It is used only when
			// nothing matches, and a later default replaces an earlier one.
			for (var i = 3; i < instruction.parameters.Length; i++)
			{
				var comparison = instruction.parameters[i].Split(Colon);

				var key = comparison[0];
				if (key.ToLower() == "[default]")
				{
					defaultLabel = comparison[1];
					continue;
				}

				// check if we have a match

				var val = 0f;

				// lower or equal
				if (StringHelper.StartsWithFast(key, "<="))
				{
					// The two-character prefixes are tested before "<" and ">" because "<=2" also
					// starts with "<". Otherwise it would be parsed with only one character
					// stripped.
					val = CultureNeutralParse.Float(key.Substring(2));
					if (value <= val)
					{
						GotoLabel(request, context, comparison[1]);
						return;
					}
				}
				// greater or equal
				else if (StringHelper.StartsWithFast(key, ">="))
				{
					val = CultureNeutralParse.Float(key.Substring(2));
					if (value >= val)
					{
						GotoLabel(request, context, comparison[1]);
						return;
					}
				}
				// lower
				else if (StringHelper.StartsWithFast(key, "<"))
				{
					val = CultureNeutralParse.Float(key.Substring(1));
					if (value < val)
					{
						GotoLabel(request, context, comparison[1]);
						return;
					}
				}
				// greater
				else if (StringHelper.StartsWithFast(key, ">"))
				{
					val = CultureNeutralParse.Float(key.Substring(1));
					if (value > val)
					{
						GotoLabel(request, context, comparison[1]);
						return;
					}
				}
				// equal
				else
				{
					// A key with no prefix needs exact float equality, so it matches only a value
					// that compares equal to the parsed number.
					val = CultureNeutralParse.Float(key);
					if (value == val)
					{
						GotoLabel(request, context, comparison[1]);
						return;
					}
				}
			}

			// If nothing matched and there is no usable default, Result stays None and the finally
			// block turns it into Failed.
			if (!string.IsNullOrWhiteSpace(defaultLabel))
			{
				GotoLabel(request, context, defaultLabel);
			}
		}
		finally
		{
			if (request.Result == CallResult.None)
			{
				request.Result = CallResult.Failed;
			}
		}
	}

	private void GotoLabel(InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context, string label)
	{
		int lineNumber;
		// A missing label fails the request instead of jumping. Otherwise the block continues at
		// the label's line with Passed.
		if (!context.InstructionBlock.GetLineNumberByLabel(label, out lineNumber))
		{
			CSDebug.LogError("Label " + StringHelper.Quoted(label) + " not found in instructionBlock " + StringHelper.Quoted(context.InstructionBlock.name), this);
			request.Result = CallResult.Failed;
			return;
		}

		context.Line = lineNumber;
		request.Result = CallResult.Passed;
	}
}
