/*
 * Finds the first GameObject in the active scene whose name equals the instruction's first
 * parameter and sets each of its direct children active or inactive according to turnOn. The
 * scene's root objects are copied into a reused list, and each root's hierarchy is searched
 * depth-first until a match is found. A missing target is logged. Any early return or exception
 * leaves the result at NONE, and the finally block turns that into ERROR.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZALVETIA.InstructionMachine
{
    public class HierarchyInstructionHandler : AInstructionHandler
    {
        /// <summary>
        /// This one value is applied to every direct child, so false hides them all and true shows
        /// them all.
        /// </summary>
        [SerializeField] private bool turnOn = true;
        /// <summary>
        /// Kept between calls to avoid a new allocation on each Execute, so it is cleared before
        /// every fill.
        /// </summary>
        List<GameObject> rootGameObjects = new List<GameObject>();
        
        protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request,
            InstructionMachine.ExecutionContext context)
        {
            try
            {
                string targetName = instruction.parameters[0];
                Scene activeScene = SceneManager.GetActiveScene();
                
                rootGameObjects.Clear();
                // Raising the capacity to at least rootCount first means GetRootGameObjects fills
                // the list without growing it step by step.
                rootGameObjects.Capacity = Mathf.Max(rootGameObjects.Capacity, activeScene.rootCount);
                activeScene.GetRootGameObjects(rootGameObjects);

                GameObject targetGameObject = null;
                foreach (GameObject rootGameObject in rootGameObjects)
                {
                    // The first root whose branch holds a match wins, and later roots are not
                    // searched.
                    targetGameObject = SearchInBranch(rootGameObject.transform, targetName);
                    if (targetGameObject != null)
                    {
                        break;
                    }
                }

                if (targetGameObject == null)
                {
                    Debug.LogWarning(targetName + " not found.");
                    return;
                }

                // Only direct children change. The target itself and deeper descendants keep their
                // own active flags.
                foreach (Transform child in targetGameObject.transform)
                {
                    child.gameObject.SetActive(turnOn);
                }
                
                request.Result = CallResult.SUCCESS;
            }
            finally
            {
                // This catches the early return for a missing target and any exception, such as an
                // empty parameters array, and reports ERROR for them.
                if (request.Result == CallResult.NONE)
                {
                    request.Result = CallResult.ERROR;
                }
            }
        }

        /// <summary>
        /// The search is pre-order: the branch itself is checked before its children, so an
        /// ancestor with the name is returned before a same-named descendant. It returns null when
        /// nothing in the branch matches.
        /// </summary>
        private GameObject SearchInBranch(Transform branch, string gameObjectName)
        {
            if (branch.name == gameObjectName)
            {
                return branch.gameObject;
            }

            for (int i = 0; i < branch.childCount; i++)
            {
                Transform child = branch.GetChild(i);
                GameObject gameObject = SearchInBranch(child, gameObjectName);
                if (gameObject != null)
                {
                    return gameObject;
                }
            }

            return null;
        }
    }
}
