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
        // A wrong count is only logged; execution continues.
        if(instruction.parameters.Length < 1 || instruction.parameters.Length > 3)
        {
            CSDebug.LogError("Invalid parameter count");
        }

        // Counts non-blank parameters but indexes by position, so a blank in the middle shifts
        // which values get used. Three values pass the second and third joined by ";".
        switch(instruction.parameters.Where(x => !string.IsNullOrWhiteSpace(x)).Count())
        {
            case 1:
                this.singleSceneHandler.StartLoadSceneAsync(instruction.parameters[0], null, false);
                break;

            case 2:
                this.singleSceneHandler.StartLoadSceneAsync(instruction.parameters[0], instruction.parameters[1], false);
                break;

            case 3:
                this.singleSceneHandler.StartLoadSceneAsync(instruction.parameters[0], instruction.parameters[1] + ";" + instruction.parameters[2], false);
                break;
        }

        request.Result = CallResult.Success;
    }
}
