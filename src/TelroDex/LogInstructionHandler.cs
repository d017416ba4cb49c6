/*
 * Writes the current frame number and the instruction's parameters, joined by spaces, to the debug
 * log. For example, parameters a and b give "Frame: 42: a b". The request is always reported as
 * succeeded.
 */
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;

namespace TelroDex
{
    public class LogInstructionHandler : AInstructionHandler
    {
        #region Overrides
        protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            CSDebug.Log(string.Format("Frame: {0}: {1}", UnityEngine.Time.frameCount, string.Join(" ", instruction.parameters)));
            request.Result = CallResult.Succeeded;
        }
        #endregion
    }
}
