/*
 * Sets a float RootBinding on a point of interest, or on a child of it, from a script instruction.
 * Parameter 0 names a registered POI, and the SelectedPointOfInterest binding is used when it is
 * empty. Parameter 1 is an optional child path, 2 the binding name, and 3 the value, which is
 * parsed with CultureNeutralParse.Float.
 */
using System.Linq;
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;

public class PoiFloatBindingValueSetterInstructionHandler : AInstructionHandler
{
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

			// The count is checked only after the POI lookup, so a missing POI is reported first.
			if (instruction.parameters == null || instruction.parameters.Length != 4)
			{
				CSDebug.LogError("Invalid parameter count", this);
				return;
			}

			var target = poi.transform;
			if (instruction.parameters.Length > 1 && !string.IsNullOrEmpty(instruction.parameters[1]))
				target = poi.transform.Find(instruction.parameters[1], true);

			var injectName = instruction.parameters[2];
			var newFloatValue = CultureNeutralParse.Float(instruction.parameters[3]);

			var binding = Injection.Get<RootBinding<float>>(target, injectName);
			if(binding == null)
			{
				CSDebug.LogError("RootBinding<float> with injectName " + StringHelper.Quoted(injectName) + " not found on " + target.name, this);
				return;
			}

			binding.SetImmediate(newFloatValue);

			request.Result = CallResult.Passed;
		}
		finally
		{
			// Any path that did not reach Passed ends as Failed, early returns included.
			if (request.Result == CallResult.None)
			{
				request.Result = CallResult.Failed;
			}
		}
	}
}
