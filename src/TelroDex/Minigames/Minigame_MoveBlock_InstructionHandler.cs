/*
 * Moves a block, given by an injected point-of-interest binding, in a direction read from the
 * instruction machine's flags, and reports the outcome back as a flag. Subscribers of OnMoveBlock
 * perform the move, and the first one that returns a value decides success. Before they are asked,
 * the old success and fail flags are removed, so afterwards exactly one of the two is set.
 */
using System;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using System.Linq;
using UnityEngine;

namespace TelroDex.Minigames
{
    public class Minigame_MoveBlock_InstructionHandler : AInstructionHandler
    {
        // boolean if Success or not
        public event Func<PointOfInterest /* PointOfInterest Block */, Vector2Int /* Move Direction */, Boolean?> OnMoveBlock;

        [Injected]
        private IBinding<PointOfInterest> selectedPointOfInterest;
        [SerializeField]
        private String selectedPointOfInterestName;

        /// <summary>
        /// The direction flags are checked in the order up, left, down, right, and only the first
        /// one found counts.
        /// </summary>
        [SerializeField]
        private String moveLeftFlag    = "Move_Left";
        [SerializeField]
        private String moveRightFlag   = "Move_Right";
        [SerializeField]
        private String moveUpFlag      = "Move_Up";
        [SerializeField]
        private String moveDownFlag    = "Move_Down";

        [SerializeField]
        private String moveSuccessFlag = "Move_Success";
        [SerializeField]
        private String moveFailFlag    = "Move_Fail";
        
        protected override void Execute(
            Instruction instruction,
            InstructionMachine.Request_Instruction request,
            InstructionMachine.ExecutionContext context)
        {
            try
            {
                // The binding is resolved lazily by name and reused on later calls.
                if (this.selectedPointOfInterest.IsNull())
                {
                    this.selectedPointOfInterest = Injection.Get<IBinding<PointOfInterest>>(this, this.selectedPointOfInterestName);
                }

                if (this.selectedPointOfInterest == null)
                {
                    Debug.LogError("Could not find PointOfInterest with Name " + this.selectedPointOfInterestName, this);
                    return;
                }
                
                if (!this.selectedPointOfInterest.IsBound)
                {
                    Debug.LogError("Found SelectedPointOfInterestBinding with InjectName " + this.selectedPointOfInterestName + " but no data is bound", this);
                    return;
                }

                // Stays at (0,0) when no direction flag is set, which the check below treats as an
                // error.
                Vector2Int direction = new Vector2Int();

                if      (context.MachineFlags.Contains(moveUpFlag))
                    direction = Vector2Int.up;
                else if (context.MachineFlags.Contains(moveLeftFlag))
                    direction = Vector2Int.left;
                else if (context.MachineFlags.Contains(moveDownFlag))
                    direction = Vector2Int.down;
                else if (context.MachineFlags.Contains(moveRightFlag))
                    direction = Vector2Int.right;

                if (direction == default)
                {
                    Debug.LogError("No direction Flag set!", this);
                    return;
                }

                // Removed before the move so that a result flag from an earlier call is not left
                // in place alongside this one.
                context.InstructionMachine.RemoveFlag(moveSuccessFlag);
                context.InstructionMachine.RemoveFlag(moveFailFlag);

                // Stays false if every subscriber returns null, which yields the fail flag.
                Boolean success = false;
                foreach (Delegate eventHandler in OnMoveBlock.GetInvocationList())
                {
                    // Each handler is called in subscription order with the point of interest's
                    // data and the direction.
                    Boolean? result = (Boolean?) eventHandler.DynamicInvoke(this.selectedPointOfInterest.Data, direction);
                    if (result.HasValue)
                    {
                        success = result.Value;
                        break;
                    }
                }

                context.InstructionMachine.AddFlag(success ? moveSuccessFlag : moveFailFlag);
                request.Result = CallResult.finished;
            }
            finally
            {
                // Early returns and exceptions end with noSuccess.
                if (request.Result == CallResult.inProgress)
                    request.Result = CallResult.noSuccess;
            }
        }
    }
}
