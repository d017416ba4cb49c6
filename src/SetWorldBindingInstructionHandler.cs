/*
 * Handles an instruction that sets a World root binding. Parameter 0 names the world, which is
 * looked up in the world profile. The optional parameter 1 names the binding to inject.
 */
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using System.Collections;
using UnityEngine;

public class SetWorldBindingInstructionHandler : AInstructionHandler
{
    [Injected] private WorldProfile worldProfile;
    [Injected] RootBinding<World> worldBinding;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(),GetService(out worldProfile));
    }

    protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {
        try
        {
            // Without a second parameter, the empty name is used for the lookup.
            string injectName = instruction.parameters.Length > 1 ? instruction.parameters[1] : "";
            Injection.Get(out worldBinding, this, injectName);
            if (worldBinding.IsNull())
            {
                CSDebug.LogError("RootBinding<World> with injectName " + injectName + " not found");
            }
            else
            {
                // Result becomes Succeeded only after the binding has been set.
                worldBinding.SetImmediate(worldProfile.GetWorldByName(instruction.parameters[0]));
                request.Result = CallResult.Succeeded;
            }
        }
        finally
        {
            // Any path that leaves the result Unknown ends as Failed, including a missing binding
            // or an exception; an exception still propagates.
            if (request.Result == CallResult.Unknown)
            {
                request.Result = CallResult.Failed;
            }
        }
    }
}
