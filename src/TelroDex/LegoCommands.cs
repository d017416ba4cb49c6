/*
 * Undo and redo commands that snapshot and restore the bricks of a construction spot. A save
 * command captures the spot's current bricks as a serialized construction, and performing it
 * yields a load command carrying that snapshot. Performing a load command first snapshots the spot
 * again and then loads its stored construction. It returns a load command that holds the state
 * from just before the load.
 */
using System;
using TelroDex;
using ProtoBuf;
using ZALVETIA.Undo;
using Object = UnityEngine.Object;

namespace TelroDex {
        public struct SaveCurrentConstructionSpotStateCommand : IChangeHistoryCommand {
            int IChangeHistoryCommand.GroupIndex {
                get;
                set;
            }
            
            public ConstructionSpot Spot { get; set; }
            
            public SerializedConstruction SerializedConstruction { get; set; }

            /// <summary>
            /// The snapshot is taken immediately and tagged "UndoRedo".
            /// </summary>
            public static IChangeHistoryCommand CreateFromCurrentSpotState(ConstructionSpot spot) {
                return new SaveCurrentConstructionSpotStateCommand() {
                    Spot = spot,
                    SerializedConstruction = ConstructionSerializer.CreateSerializedConstruction(spot.GetSerializableBricks(), "UndoRedo")
                };
            }

            /// <summary>
            /// Leaves the spot untouched and only builds the load command, taking a fresh snapshot
            /// if none was stored.
            /// </summary>
            public IChangeHistoryCommand Perform() {
                return new LoadCurrentConstructionSpotStateCommand() {
                    Spot = Spot,
                    SerializedConstruction = SerializedConstruction ?? ConstructionSerializer.CreateSerializedConstruction(Spot.GetSerializableBricks(), "UndoRedo"),
                };
            }
        }
        
        public struct LoadCurrentConstructionSpotStateCommand : IChangeHistoryCommand {
            int IChangeHistoryCommand.GroupIndex {
                get;
                set;
            }
            
            public ConstructionSpot Spot { get; set; }
            
            public SerializedConstruction SerializedConstruction { get; set; }
            
            public IChangeHistoryCommand Perform() {
                // The snapshot must be taken before loading; otherwise it would capture the
                // construction being loaded instead of the one being replaced.
                var undoCommand = new LoadCurrentConstructionSpotStateCommand() {
                    Spot = Spot,
                    SerializedConstruction = ConstructionSerializer.CreateSerializedConstruction(Spot.GetSerializableBricks(), "UndoRedo"),
                };
                // Loading follows the spot's current sandbox mode flag.
                ConstructionSerializer.RuntimeLoadSerializedConstruction(SerializedConstruction, Spot, Spot.SandboxModeOn);
                return undoCommand;
            }
        }
}
