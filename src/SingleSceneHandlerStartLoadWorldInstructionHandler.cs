/*
 * Handles an instruction that can set a scene for the current world to load from its first
 * parameter, then asks the scene handler to load the selected world.
 */
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using System.Collections;

public class SingleSceneHandlerStartLoadWorldInstructionHandler : AInstructionHandler
{
    #region Injected CSServices
    [Injected]
    private SingleSceneHandler singleSceneHandler;
    #endregion

    protected override IEnumerable AwakeEx()
    {
        yield return InitializationBehaviour.WaitAll(
            base.AwakeEx(),
            GetService(out singleSceneHandler));
    }

    protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {
        var demandedScene = instruction.parameters != null && instruction.parameters.Length >= 1 ? instruction.parameters[0] : "";
        if (!string.IsNullOrWhiteSpace(demandedScene))
        {
            if(SceneUtils.DoesSceneExist(demandedScene))
            {
                singleSceneHandler.SetDesiredSceneNameForCurrentWorldToLoad(demandedScene);
            }
            else
            {
                CSDebug.LogError($"You tried to load an unexisting scene: {demandedScene}!");
            }
        }
        // Called even when no scene or an unknown scene was given. The handler may still ignore
        // the call while a load runs or when the selection is already current.
        singleSceneHandler.StartLoadWorldAsync();
        // Reported done at once, because the load only starts here.
        request.Result = CallResult.Done;
    }
}
