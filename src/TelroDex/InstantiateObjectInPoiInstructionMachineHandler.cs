/*
 * Handles an instruction that spawns a prefab at a point of interest and, by default, moves it
 * onto a nearby NavMesh point. Parameters are read by position: prefab name, optional point of
 * interest name, optional child slot name, a cleanup flag and a NavMesh placement flag; the last
 * two default to true. The slot is a named child of the point of interest, otherwise its default
 * slot child, otherwise its root. With cleanup on, the spawned instance is recorded and destroyed
 * when the instruction machine ends. Any exit that leaves the request NotHandled is reported as
 * Failed.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using ZALVETIA.InstructionMachine;
using UnityEngine;
using UnityEngine.AI;

namespace TelroDex
{
    public class InstantiateObjectInPoiInstructionMachineHandler: AInstructionHandler
    {
        /// <summary>
        /// Holds only instances spawned with cleanup on; InstructionMachine_Ended empties it.
        /// </summary>
        private List<PoolableReference<Transform>> instances = new List<PoolableReference<Transform>>();
      
        [SerializeField]
        private List<GameObject> instantiatables;
        
        [SerializeField]
        private string defaultSlotName = "CompanionSlot";
        
        [Injected]
        private IBinding<PointOfInterest> selectedPointOfInterest;

        [SerializeField]
        private string selectedPointOfInterestName;

        private Camera mainCam;

        protected override void Execute(Instruction instruction,
                                        InstructionMachine.Request_Instruction request,
                                        InstructionMachine.ExecutionContext context)
        {
            try
            {
                // Parameter 0 is compared with the prefab GameObject names, and the first match
                // wins.
                GameObject instantiation = instantiatables.FirstOrDefault(x => x.name == instruction.parameters[0]);
                if (instantiation == null)
                {
                    Debug.LogError("Could not find instantiatable object with Name " + instruction.parameters[0], this);
                    return;
                }
                
                // find optional poi parameter. If poi parameter is not given try to find it by injection
                PointOfInterest poi = null;
                if (instruction.parameters.Length > 1)
                {
                    // Parameter 1 names a registered point of interest; a miss falls through to
                    // the injected binding below.
                    poi = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == instruction.parameters[1]);
                }
                
                // if poi parameter was not given or was not found. Try to find poi by injection
                if (poi == null)
                {
                    // Resolved again on every call by selectedPointOfInterestName, replacing
                    // whatever was stored before.
                    selectedPointOfInterest = Injection.Get<IBinding<PointOfInterest>>(this, selectedPointOfInterestName);
                    if (selectedPointOfInterest == null)
                    {
                        Debug.LogError("Could not find PointOfInterest with Name " + selectedPointOfInterestName, this);
                        return;
                    }

                    if (!selectedPointOfInterest.IsBound)
                    {
                        Debug.LogError("Found SelectedPointOfInterestBinding with InjectName " +
                                       selectedPointOfInterestName + " but no data is bound", this);
                        return;
                    }

                    poi = selectedPointOfInterest.Data;
                }

                Transform slot = poi.transform;
                
                // find optional childName parameter
                var childNameParameter = instruction.parameters.Length > 2 ? instruction.parameters[2] : null;
                // Parameter 2 selects a child of the point of interest. A blank or absent value
                // uses the default slot instead, and a missing child keeps the root.
                if (!string.IsNullOrWhiteSpace(childNameParameter))
                {
                    var tempSlot = slot;
                    slot = poi.transform.Find(childNameParameter, true);
                    if (slot == null)
                    {
                        slot = tempSlot;
                        Debug.LogError("Could not find child with name " + instruction.parameters[2] + ". Instantiating in POI-Object-Root instead!", this);
                    }
                }
                else
                {
                    Transform companionSlot = poi.transform.Find(defaultSlotName, true);
                    if (companionSlot != null)
                    {
                        slot = companionSlot;
                    }
                }
                
                // Parameter 3 counts as true when absent. Subscribing here means
                // InstructionMachine_Ended runs when this machine ends.
                bool cleanup = instruction.parameters?.Length >= 4 ? instruction.parameters[3].ToBool() : true;
                if (cleanup)
                {
                    context.InstructionMachine.Ended += InstructionMachine_Ended;
                }

                //instantiate
                var newInstance = GameObjectHelper.Instantiate(instantiation, slot, null, null, null, instantiation.name);
                if (cleanup)
                {
                    this.instances.Add(new PoolableReference<Transform>(newInstance.transform));
                }

                // Parameter 4 counts as true when absent and makes the code search the NavMesh
                // near the slot; false places the instance at the slot.
                if (instruction.parameters?.Length >= 5 ? instruction.parameters[4].ToBool() : true)
                {
                    // check for free spot
                    if (mainCam == null)
                    {
                        mainCam = Camera.main;
                    }
                    // The search direction points away from the camera in the XZ plane. The
                    // fallback covers a camera looking straight up or down, where that projection
                    // is zero.
                    Vector2 xz = -mainCam.transform.forward.XZ();
                    if (xz == Vector2.zero)
                    {
                        xz = (Vector2)(mainCam.transform.rotation * Vector3.forward);
                    }

                    Vector3 direction = new Vector3(xz.x, 0, xz.y).normalized;

                    Vector3 center;
                    // First pass: four samples from the slot outward, 0 to 3 steps of
                    // LegoGrid.gridSize.x apart. Each sample accepts a NavMesh point within 20
                    // units, and the first hit places the instance.
                    for (int i = 0; i < 4; i++)
                    {
                        center = slot.position;
                        
                        if (NavMesh.SamplePosition(center + direction * i * LegoGrid.gridSize.x, out NavMeshHit hit, 20, NavMesh.AllAreas))
                        {
                            newInstance.transform.position = hit.position;
                            request.Result                 = CallResult.Ok;
                            return;
                        }
                    }
                    
                    if (slot != poi.transform)
                    {
                        // Second pass mirrors the slot through the point of interest: a point at
                        // (0,0,0) and a slot at (2,0,1) give the center (-2,0,-1).
                        center = poi.transform.position + (poi.transform.position - slot.position);
                        for (int i = 0; i < 4; i++)
                        {
                            if (NavMesh.SamplePosition(center + direction * i * LegoGrid.gridSize.x, out NavMeshHit hit, 20, NavMesh.AllAreas))
                            {
                                newInstance.transform.position = hit.position;
                                request.Result                 = CallResult.Ok;
                                return;
                            }
                        }

                        center = poi.transform.position;

                        var slotPoiDistance = Vector2.Distance(slot.position.XZ(), poi.transform.position.XZ());

                        // Third pass circles the point of interest at the slot's horizontal
                        // distance, with angle arguments 40, 60 and so on up to 380.
                        for (int i = 0; i < 18; i++)
                        {
                            if (NavMesh.SamplePosition(center + (direction * slotPoiDistance).RotateAroundY((i * 20) + 40),
                                                       out NavMeshHit hit,
                                                       20,
                                                       NavMesh.AllAreas))
                            {
                                newInstance.transform.position = hit.position;
                                request.Result                 = CallResult.Ok;
                                return;
                            }
                        }
                    }

                    // Reached when no pass hits, or when the slot is the root and the first pass
                    // fails.
                    CSDebug.LogWarning("Unable to find proper navMeshPosition for instantiation.", this);
                }

                // instantiated object directly on the POI for last resort
                newInstance.transform.position = slot.position;

                request.Result = CallResult.Ok;
            }
            finally
            {
                // Any exit that leaves the result at NotHandled becomes Failed; a thrown exception
                // still propagates after this runs.
                if (request.Result == CallResult.NotHandled)
                {
                    request.Result = CallResult.Failed;
                }
            }
        }
        
        private void InstructionMachine_Ended(InstructionMachine machine, bool succeeded)
        {
            // Removes one subscription, then destroys every tracked instance whose reference still
            // resolves, and clears the list.
            machine.Ended -= InstructionMachine_Ended;
       
            for (int i = 0; i < instances.Count; i++)
            {
                Transform instance = instances[i].Get();
                if (instance != null)
                {
                    instance.gameObject.DestroyImmediate();
                }
            }

            instances.Clear();
        }
    }
}
