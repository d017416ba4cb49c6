/*
 * Tracks whether the construction stays intact once simulation begins. Any simulation state change
 * sets Achieved to true, and a ConstructionBroke event from the cluster manager sets it to false.
 * Both handlers are attached on enable and detached on disable.
 */
namespace TelroDex
{
    using System.Collections;
    using UnityEngine;
    using ZALVETIA.Essentials;
    using ZALVETIA.GameSDK;
    using ZALVETIA.MRBPhysics;

    public class FinishCriteria_NoBreak : ALevelFinishCriteria
    {
        [Injected]
        private BrickClusterManager clusterManager;
        [Injected]
        private ConsistentServicesStepper servicesStepper;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                GetService(out servicesStepper),
                GetService(out clusterManager)
            );
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            servicesStepper.SimulationStateChanged += ServicesStepper_SimulationStateChanged;
            clusterManager.ConstructionBroke += ClusterManager_ConstructionBroken;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            servicesStepper.SimulationStateChanged -= ServicesStepper_SimulationStateChanged;
            clusterManager.ConstructionBroke -= ClusterManager_ConstructionBroken;
        }

        private void ServicesStepper_SimulationStateChanged(ConsistentServicesStepper.SimulationState obj)
        {
            // Every state change resets the goal to true, whatever the new state is; only a later
            // break clears it again.
            Achieved = true; // start
        }

        private void ClusterManager_ConstructionBroken()
        {
            Achieved = false;
        }
    }
}
