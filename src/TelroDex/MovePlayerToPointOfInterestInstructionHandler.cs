/*
 * Moves the selected minifigure's NavMeshAgent onto a point of interest, or onto a named child of
 * it when a second parameter is given, in one synchronous call. The point of interest is found by
 * registry name, with an injected binding as fallback. The agent is warped to its own position and
 * then moved by the offset to the target. Any early return or exception leaves the request as
 * error through the finally block.
 */
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace TelroDex
{
    public class MovePlayerToPointOfInterestInstructionHandler : AInstructionHandler
    {
        [Injected]
        private SelectedMinifigureBinding selectedMinifigureBinding;

        [SerializeField]
        private string selectedMinifigureBindingName;

        protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                if (selectedMinifigureBinding.IsNull()) Injection.Get(out selectedMinifigureBinding, this, selectedMinifigureBindingName);

                var poiName = instruction.parameters[0];
                // The child path is optional; a missing, null or empty value keeps the point of
                // interest's own transform.
                var subPath = instruction.parameters.Length > 1 ? instruction.parameters[1] : null;
                var poi = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == poiName);
                if (poi is null) poi = Injection.Get<IBinding<PointOfInterest>>(this, poiName)?.Data;
                if (poi == null)
                {
                    $"Could not find PointOfInterest with InjectName {poiName}".LogError(this);
                    return;
                }

                Transform target = poi.transform;
                if (!string.IsNullOrEmpty(subPath)) target = target.Find(subPath, true);

                var agent = selectedMinifigureBinding.Data.GetComponent<NavMeshAgent>();
                // Warping onto its present position places the agent where it already stands
                // before the relative move.
                agent.Warp(agent.transform.position);
                var currentPosition = agent.transform.position;
                Vector3 offset = target.position - currentPosition;
                // Move takes a relative offset, so target minus current position aims at the
                // target, as far as the navmesh allows.
                agent.Move(offset);
                request.Result = CallResult.success;
            }
            finally
            {
                if (request.Result == CallResult.neutral)
                    request.Result = CallResult.error;
            }
        }
    }
}
