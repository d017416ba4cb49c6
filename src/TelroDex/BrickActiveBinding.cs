/*
 * Computes whether a brick counts as active, recomputing its value whenever the brick's
 * path-to-anchor or inside-build-volume binding reports a change. AwakeEx resolves the brick and
 * both bindings, OnEnableEx subscribes to them, and OnDisableEx unsubscribes. The value itself
 * comes from GetData, which combines the brick's anchor status, source, anchor path, build volume
 * and no-build state.
 */
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

namespace TelroDex
{
    public class BrickActiveBinding : Binding<bool>
    {
        [Injected] Brick brick;
        [Injected] IBinding<bool> hasPathToAnchorBinding;
        [SerializeField, FormerlySerializedAs("connectedToAnchorBindingName")] string hasPathToAnchorBindingName;
        [Injected] IBinding<bool> isCompletelyInsideBuildVolumeBinding;
        [SerializeField] string isCompletelyInsideBuildVolumeBindingName;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(), 
                this.GetService(out brick, null, false, true, true),
                this.GetService(out hasPathToAnchorBinding, hasPathToAnchorBindingName, false, true, false), 
                this.GetService(out isCompletelyInsideBuildVolumeBinding, isCompletelyInsideBuildVolumeBindingName, false, true, false)
            );
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            hasPathToAnchorBinding.DataChanged += Binding_DataChanged;
            isCompletelyInsideBuildVolumeBinding.DataChanged += Binding_DataChanged;
        }
        
        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            // Each binding is checked before unsubscribing, since it may not have been resolved.
            if (hasPathToAnchorBinding != null)
            {
                hasPathToAnchorBinding.DataChanged -= Binding_DataChanged;
            }

            if(isCompletelyInsideBuildVolumeBinding != null)
            {
                isCompletelyInsideBuildVolumeBinding.DataChanged -= Binding_DataChanged;
            }
        }

        void Binding_DataChanged(bool before, bool after)
        {
            // The before/after values are ignored. The whole state is recomputed from the brick.
            UpdateBindingImmediate();
        }

        /// <summary>
        /// Anchors and non-modifiable level bricks are always active. Any other brick needs a path
        /// to an anchor, must be fully inside a build volume or in a micro spot, and must not touch
        /// a no-build volume. Example: path true, inside false and not a micro spot gives false.
        /// </summary>
        protected override bool GetData()
        {
            if (brick.IsAnchor)
                return true;

            if (brick.Source == Brick.BrickSource.LevelBrick_NonModifiable)
                return true;

            if (brick.HasPathToAnchor)
            {
                if(brick.IsCompletelyInsideBuildVolume || brick.IsInMicroSpot)
                    return !brick.IsIntersectingNoBuildVolume;
            }

            return false;
        }
    }
}
