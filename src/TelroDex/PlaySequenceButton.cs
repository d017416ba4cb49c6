/*
 * Button that runs a serialized instruction block by name on an instruction machine, which is
 * resolved by name while awakening.
 */
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using System.Collections;
using UnityEngine;

namespace TelroDex
{
    public class PlaySequenceButton : CSButton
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

        protected override void OnClicked()
        {
            // Passes only the block name, with no response object and no parameters.
            instructionMachine.ExecuteInstructionBlock(sequenceName);
        }
    }
}
