/*
 * Turns the bound brick manipulation data into a world-space position for other bindings. The root
 * binding holds that data, and the position binding reads from it. The position binding recomputes
 * in every LateUpdate and returns one of several variants: raw, grid-aligned, aligned only on X
 * and Z, or aligned on X and Z with the height moved to the brick's top or bottom. When the source
 * is unbound or its data is not valid, it returns the zero vector.
 */
using TelroDex.Grid;
using ZALVETIA.AudioToolkit;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.InstructionMachine;
using ZALVETIA.Undo;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TelroDex
{
    public class BrickHandlerMetaRootBinding : RootBinding<BrickHandlerMeta>
    {
    }

    /// <summary>
    /// The high execution order places this LateUpdate after the LateUpdate of scripts with a lower
    /// order, so the position is read after their changes for the frame.
    /// </summary>
    [DefaultExecutionOrder(30000)]
    public class BrickHandlerMetaToPositionBinding : BindingToBinding<BrickHandlerMeta, Vector3>
    {
        public enum PositionType
        {
            RawPosition,
            AlignedPosition,
            AlignedPositionXZ,
            AlignedPositionXZ_YTopOfBrick,
            AlignedPositionXZ_YBottomOfBrick
        }

        [SerializeField]
        PositionType positionType;

        // Its in the LateUpdate and we prefer immediate updates, because updates to shapes and visuals are done in the Update loop as well.
        void LateUpdate()
        {
            UpdateBindingImmediate();
        }

        /// <summary>
        /// The unbound and invalid checks come first because every case below reads the brick and
        /// the manipulation positions from the data.
        /// </summary>
        protected override Vector3 GetData()
        {
            if (!Source.IsBound || !Source.Data.Valid)
            {
                return default;
            }

            switch (positionType)
            {
                case PositionType.RawPosition:
                    return Source.Data.CurrentManipulationPosition_Visual_WS;
                case PositionType.AlignedPosition:
                    return Source.Data.CurrentAlignedManipulationPosition_Visual_WS;
                // Keeps the raw height and takes only the horizontal coordinates from the aligned
                // position.
                case PositionType.AlignedPositionXZ:
                    return new Vector3(
                        Source.Data.CurrentAlignedManipulationPosition_Visual_WS.x,
                        Source.Data.CurrentManipulationPosition_Visual_WS.y,
                        Source.Data.CurrentAlignedManipulationPosition_Visual_WS.z
                    );
                case PositionType.AlignedPositionXZ_YTopOfBrick:
                {
                    // The brick's bottom is the manipulation height minus its offset from the
                    // floor, and the top adds the brick's local bounds height. With y 3.2, offset
                    // 0.2 and height 1.2, the bottom is 3.0 and the top is 4.2.
                    float topOfMouseBrick = Source.Data.CurrentManipulationPosition_Visual_WS.y - Source.Data.ManipulationPositionYOffsetFromFloor_WS + Source.Data.Brick.BrickConfiguration.LocalBounds.size.y;
                    return new Vector3(
                        Source.Data.CurrentAlignedManipulationPosition_Visual_WS.x,
                        topOfMouseBrick,
                        Source.Data.CurrentAlignedManipulationPosition_Visual_WS.z
                    );
                }
                case PositionType.AlignedPositionXZ_YBottomOfBrick:
                {
                    float yBottomOfBrick = Source.Data.CurrentManipulationPosition_Visual_WS.y - Source.Data.ManipulationPositionYOffsetFromFloor_WS;
                    return new Vector3(
                        Source.Data.CurrentAlignedManipulationPosition_Visual_WS.x,
                        yBottomOfBrick,
                        Source.Data.CurrentAlignedManipulationPosition_Visual_WS.z
                    );
                }
            }

            // Reached only for a value not named in the switch.
            return default(Vector3);
        }
    }
}
