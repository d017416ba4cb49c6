/*
 * Starts an asynchronous scene load on the single scene handler from one to three instruction
 * parameters and reports success at once, without waiting for the load.
 */
using ZALVETIA.InstructionMachine;
using ZALVETIA.Essentials;
using System.Collections;
using System.Linq;

public class SingleSceneHandlerStartLoadSceneInstructionHandler : AInstructionHandler
{
    [Injected]
    private SingleSceneHandler singleSceneHandler;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(
            base.AwakeEx(),
            this.GetService(out singleSceneHandler)
        );
    }

    protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {
        // A count outside 1..3 is only logged; execution continues.
        if(instruction.parameters.Length < 1 || instruction.parameters.Length > 3)
        {
            CSDebug.LogError("Invalid parameter count");
        }

        // Counts and indexes only the non-blank parameters, so a blank in the middle is skipped.
        // Three values pass the second and third joined by ";".
        var values = instruction.parameters.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
        // With no non-blank value, or more than three, no case matches and no load starts.
        switch(values.Length)
        {
            case 1:
                this.singleSceneHandler.StartLoadSceneAsync(values[0], null, false);
                break;

            case 2:
                this.singleSceneHandler.StartLoadSceneAsync(values[0], values[1], false);
                break;

            case 3:
                this.singleSceneHandler.StartLoadSceneAsync(values[0], values[1] + ";" + values[2], false);
                break;
        }

        // Success is set unconditionally, whether or not a load was started.
        request.Result = CallResult.Success;
    }
}
