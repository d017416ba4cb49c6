/*
 * Reparents the selected minifigure under a registered point of interest, or under a child found
 * by path, and remembers the parent it had before. The point of interest is found by registry name
 * only, with no injection fallback. A missing point of interest or child path logs an error, and
 * the finally block marks the request as error. GetPreviousParent gives other code the stored
 * parent, keyed by the minifigure's transform.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;

namespace TelroDex
{
    public class ParentPlayerToPointOfInterestInstructionHandler : AInstructionHandler
    {
        [Injected]
        private SelectedMinifigureBinding selectedMinifigureBinding;

        [SerializeField]
        private string selectedMinifigureBindingName;

        /// <summary>
        /// Keyed by the reparented transform, with one earlier parent per key; the value is null if
        /// the transform sat at the scene root.
        /// </summary>
        private Dictionary<Transform, Transform> previousParents = new Dictionary<Transform, Transform>();

        private MinifigureAnimatorUpdater Minifigure => selectedMinifigureBinding.Data;

        protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                if (selectedMinifigureBinding.IsNull()) Injection.Get(out selectedMinifigureBinding, this, selectedMinifigureBindingName);

                var pointOfInterestName = instruction.parameters[0];
                var pointOfInterest = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == pointOfInterestName);
                if (pointOfInterest == null)
                {
                    Debug.LogError($"Could not find PointOfInterest with name {pointOfInterestName}", this);
                    return;
                }

                var parent = pointOfInterest.transform;
                // The child path is read only when there are exactly two parameters; any other
                // count leaves the point of interest itself as parent.
                if (instruction.parameters.Length == 2)
                {
                    var subParentPath = instruction.parameters[1];
                    if (!string.IsNullOrEmpty(subParentPath))
                    {
                        parent = pointOfInterest.transform.Find(subParentPath, true);
                        if (parent == null)
                        {
                            Debug.LogError($"Could not find parent with path \"{subParentPath}\" in PointOfInterest with name {pointOfInterestName}", pointOfInterest);
                            return;
                        }
                    }
                }

                // Recorded before SetParent so the stored value is the old parent. Parenting again
                // overwrites it, so only the most recent earlier parent is kept.
                previousParents[Minifigure.transform] = Minifigure.transform.parent;
                // SetParent with one argument keeps the world position, so the minifigure stays in
                // place on screen.
                Minifigure.transform.SetParent(parent);
                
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
            // For an unknown transform, TryGetValue leaves parent null, so the error is logged and
            // null is returned.
            if (!previousParents.TryGetValue(transform, out Transform parent))
            {
                Debug.LogError($"Could not find previous parent for Transform {transform.name}", transform);
            }

            return parent;
        }
    }
}
