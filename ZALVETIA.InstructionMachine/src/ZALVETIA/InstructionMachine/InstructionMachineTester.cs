/*
 * Editor test hook: ticking test in the inspector runs the named block once on the machine
 * resolved by name.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class InstructionMachineTester : InitializationBehaviour
    {
        [Injected] private InstructionMachine instructionMachine;

        [SerializeField] private string instructionMachineName;
        [SerializeField] private string instruction;
        [SerializeField] private bool test;

        protected override System.Collections.IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(), GetService(out instructionMachine, instructionMachineName));
        }

        private void Update()
        {
            if (!test) return;
            // Resets the flag before the call, so each tick triggers exactly one start attempt.
            test = false;

            instructionMachine.ExecuteInstructionBlock(instruction);
        }
    }
}
