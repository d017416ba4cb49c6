/*
 * Reparents one point of interest under another, or under a child of the target found by an
 * optional third path parameter, and records the source's former parent. Both points of interest
 * are looked up by name in the registry only. A missing point of interest or child path logs an
 * error and returns early, which the finally block reports as error. GetPreviousParent returns the
 * recorded parent for a transform, or null with a logged error when none was stored.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;

namespace TelroDex
{
    public class ParentPoiToPointOfInterestInstructionHandler : AInstructionHandler
    {
        /// <summary>
        /// One entry per source transform; reparenting the same source again replaces the earlier
        /// record.
        /// </summary>
        private Dictionary<Transform, Transform> previousParents = new Dictionary<Transform, Transform>();

        protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                var sourcePoiName = instruction.parameters[0];
                var sourcePoi = Registry<PointOfInterest>.Elements.FirstOrDefault(x => x.Name == sourcePoiName);
                if (sourcePoi == null)
                {
                    Debug.LogError($"Could not find PointOfInterest with name {sourcePoiName}", this);
                    return;
                }

                var targetPoiName = instruction.parameters[1];
                var targetPoi = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == targetPoiName);
                if (targetPoi == null)
                {
                    Debug.LogError($"Could not find PointOfInterest with name {targetPoiName}", this);
                    return;
                }

                var parent = targetPoi.transform;
                // A child path needs exactly three parameters; an empty third parameter keeps the
                // target point of interest as parent.
                if (instruction.parameters.Length == 3)
                {
                    var subParentPath = instruction.parameters[2];
                    if (!string.IsNullOrEmpty(subParentPath))
                    {
                        parent = targetPoi.transform.Find(subParentPath, true);
                        if (parent == null)
                        {
                            Debug.LogError($"Could not find parent with path \"{subParentPath}\" in PointOfInterest with name {targetPoiName}", targetPoi);
                            return;
                        }
                    }
                }

                // Stored before SetParent so the former parent is kept; a null value means the
                // source was at the scene root.
                previousParents[sourcePoi.transform] = sourcePoi.transform.parent;
                // The one-argument SetParent keeps the source's world position under its new
                // parent.
                sourcePoi.transform.SetParent(parent);
                
                request.Result = CallResult.success;
            }
            finally
            {
                if (request.Result == CallResult.neutral)
                    request.Result = CallResult.error;
            }
        }
        
        public Transform GetPreviousParent(Transform transform)
        {
            // On a miss, TryGetValue leaves parent null, and that null is returned after the error
            // is logged.
            if (!previousParents.TryGetValue(transform, out Transform parent))
            {
                Debug.LogError($"Could not find previous parent for Transform {transform.name}", transform);
            }

            return parent;
        }
    }
}
