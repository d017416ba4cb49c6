/*
 * Triggers the transition into an already loaded scene and finishes when the scene handler reports
 * the swap. The handler is fetched during awake; the instruction then polls a flag set by the
 * SceneSwapComplete event until the swap happens or the request is cancelled.
 */
using ZALVETIA.InstructionMachine;
using ZALVETIA.Essentials;
using System;
using System.Collections;
using System.Threading.Tasks;

public class SingleSceneHandlerAwaitSceneSwapInstructionHandler : AInstructionHandler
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

    protected override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {
        bool sceneSwapComplete = false;
        // The arguments are ignored; only the fact that the event fired matters.
        Action<bool, bool, string> onSceneSwapComplete = (_1, _2, _3) => sceneSwapComplete = true;

        try
        {
            // Subscribing before the transition starts means a swap that completes during the call
            // is still seen.
            this.singleSceneHandler.SceneSwapComplete += onSceneSwapComplete;

            this.singleSceneHandler.TransitionIntoLoadedSceneASAP();

            // On cancellation the loop exits, the finally block unsubscribes and the result
            // becomes Aborted.
            while(!request.CancellationToken.IsCancellationRequested)
            {
                if(sceneSwapComplete)
                {
                    request.Result = CallResult.Success;
                    return;
                }

                await Task.Yield();
            }
        }
        finally
        {
            // Runs on success, on cancellation and on exceptions alike, so the handler never stays
            // subscribed.
            this.singleSceneHandler.SceneSwapComplete -= onSceneSwapComplete;
        }

        request.Result = CallResult.Aborted;
    }
}
