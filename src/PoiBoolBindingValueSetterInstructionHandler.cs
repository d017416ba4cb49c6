/*
 * Sets a boolean RootBinding on a point of interest, or on a child of it, from a script
 * instruction. Parameter 0 names a registered POI. When it is empty, the SelectedPointOfInterest
 * binding supplies the POI. Parameter 2 names the binding and parameter 3 holds the value.
 */
using System.Linq;
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;

public class PoiBoolBindingValueSetterInstructionHandler : AInstructionHandler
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

			if (instruction.parameters == null || instruction.parameters.Length != 4)
			{
				CSDebug.LogError("Invalid parameter count", this);
				return;
			}

			var target = poi.transform;
			// An empty parameter 1 keeps the POI's own transform as the root for the binding
			// lookup.
			if (instruction.parameters.Length > 1 && !string.IsNullOrEmpty(instruction.parameters[1]))
				target = poi.transform.Find(instruction.parameters[1], true);

			var injectName = instruction.parameters[2];
			var newBoolValue = bool.Parse(instruction.parameters[3]);

			var binding = Injection.Get<RootBinding<bool>>(target, injectName);
			if(binding == null)
			{
				CSDebug.LogError("RootBinding<bool> with injectName " + StringHelper.Quoted(injectName) + " not found on " + target.name, this);
				return;
			}

			binding.SetImmediate(newBoolValue);

			request.Result = CallResult.Passed;
		}
		finally
		{
			// Early returns leave Result at None, so they end here as Failed. If bool.Parse throws
			// on a malformed value, this block also marks the request Failed before the exception
			// leaves.
			if (request.Result == CallResult.None)
			{
				request.Result = CallResult.Failed;
			}
		}
	}
}
