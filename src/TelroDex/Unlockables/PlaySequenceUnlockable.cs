/*
 * During awake it fetches the instruction machine by name as a service. Unlock then runs the named
 * sequence on that machine and passes the response along, so the block's result ends the unlock.
 * Unlock depends on awake having set instructionMachine first.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;

namespace TelroDex.Unlockables
{
    /// <summary>
    /// Unlocks by running an instruction block; the unlock ends with the block's result.
    /// </summary>
    public class PlaySequenceUnlockable : AUnlockable
    {
        [Inject, SerializeField]
        InstructionMachine instructionMachine = null;

        [SerializeField]
        string instructionMachineName = null;

        [SerializeField]
        string sequenceName = null;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out instructionMachine, instructionMachineName));
        }

        public override void Unlock(Response response)
        {
            instructionMachine.ExecuteInstructionBlock(sequenceName, response);
        }
    }
}
