/*
 * Abstract base for handlers that each carry out one named instruction type for the instruction
 * machine. A handler adds itself to Registry<AInstructionHandler> when enabled and removes itself
 * when disabled, and subclasses implement Execute.
 */
using ZALVETIA.Essentials;
using UnityEngine;


namespace ZALVETIA.InstructionMachine
{

    public abstract class AInstructionHandler: InitializationBehaviour
    {

        #region fields

        [SerializeField]
        private string _instructionName;

        #endregion

        #region properties

        public string InstructionName => _instructionName;

        protected internal virtual bool TimingCriticalContinue => false;

        #endregion

        #region methods

        /// <summary>
        /// Implementations report their outcome through request.Result and may jump by assigning
        /// context.Line; the async overrides return at their first await and set Result later.
        /// </summary>
        protected internal abstract void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context);

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            Registry<AInstructionHandler>.AddDistinct( this );
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            Registry<AInstructionHandler>.Remove( this );
        }

        #endregion

    }

}
