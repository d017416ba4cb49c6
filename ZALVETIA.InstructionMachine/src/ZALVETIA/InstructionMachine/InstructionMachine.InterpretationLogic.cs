/*
 * Declares the separator that Instruction splits parameters on, plus the running block's
 * cancellation source and its caller and execution responses.
 */
using System.Threading;
using ZALVETIA.Essentials;
using JetBrains.Annotations;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public partial class InstructionMachine
    {
        internal const char ArgumentSeparator = '|';
        private CancellationTokenSource _cts;

        private ZALVETIA.Essentials.Response currentInstructionResponse;
        private Response currentInstructionExecutionResponse;
    }
}
