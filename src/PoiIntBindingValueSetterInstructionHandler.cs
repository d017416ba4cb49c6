/*
 * Handles an instruction that sets an int root binding on a point of interest. Parameter 0 names
 * the POI by its Name, and empty means the injected "SelectedPointOfInterest". Parameter 1 is the
 * binding's inject name on that POI, and parameter 2 is the value. For example, ["", "Level", "2"]
 * sets the selected POI's "Level" binding to 2. Every error path logs and returns, and the finally
 * block turns any unset result into Failure, including results left unset by exceptions.
 */
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using System.Linq;

public class PoiIntBindingValueSetterInstructionHandler : AInstructionHandler
{
    private const string selectedPointOfInterestBindingName = "SelectedPointOfInterest";

    protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {
        try
        {
            string poiName = instruction.parameters?[0];

            PointOfInterest selectedPointOfInterest = null;
            if (string.IsNullOrEmpty(poiName))
            {
                selectedPointOfInterest = Injection.Get<IBinding<PointOfInterest>>(this, selectedPointOfInterestBindingName).Data;
            }
            else
            {
                // Takes the first registered POI with a matching name, or null if none matches.
                selectedPointOfInterest = Registry<PointOfInterest>.Elements.FirstOrDefault(x => x.Name == poiName);
            }

            if (selectedPointOfInterest == null)
            {
                CSDebug.LogError("No Poi selected!", this);
                return;
            }

            // The count is checked after the POI lookup, so a missing POI is reported first.
            if (instruction.parameters == null || instruction.parameters.Length != 3)
            {
                CSDebug.LogError("Invalid parameter count", this);
                return;
            }

            string poiIntBindingName = instruction.parameters[1];
            // Parses without regard to the current culture.
            int intValue = CultureNeutralParse.Int(instruction.parameters[2]);

            var poiIntBinding = Injection.Get<RootBinding<int>>(selectedPointOfInterest, poiIntBindingName);

            if (poiIntBinding == null)
            {
                CSDebug.LogError($"RootBinding<int> with injectName {poiIntBindingName.Quoted()} not found on selectedPointOfInterest", this);
                return;
            }

            poiIntBinding.SetImmediate(intValue);

            request.Result = CallResult.Success;
        }
        finally
        {
            if (request.Result == CallResult.None)
            {
                request.Result = CallResult.Failure;
            }
        }
    }
}
