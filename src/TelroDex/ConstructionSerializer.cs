/*
 * Converts the bricks placed on a construction spot to and from their serialized form, and
 * rebuilds either a spot or a ghost preview from a serialized construction. Saving runs
 * CreateSerializedConstruction, then CreateSerializedBricks, then CreateSerializedBrick, which
 * reads each brick's shape-and-color binding and its spot-space transform.
 * RuntimeLoadSerializedConstruction clears the spot first. It then moves non-palette bricks that
 * already exist in the spot by their id and instantiates every other brick through
 * BrickInstantiator, between the Began and Ended events. RuntimeLoadGhostConstruction instead
 * instantiates ghost prefabs under a transform while the Initializer lock is held.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public static class ConstructionSerializer
    {
        /// <summary>
        /// Began is raised before any check and Ended from a finally block, so subscribers get both
        /// events even when the spot or the construction is null or an instantiation throws.
        /// </summary>
        public static event System.Action<ConstructionSpot> RuntimeLoadSerializedConstructionBegan;
        public static event System.Action<ConstructionSpot> RuntimeLoadSerializedConstructionEnded;

        public static SerializedConstruction CreateSerializedConstruction(IEnumerable<Brick> bricks, string constructionName)
        {
            return new SerializedConstruction {Name = constructionName, Bricks = CreateSerializedBricks(bricks)};
        }

        public static List<SerializedBrick> CreateSerializedBricks(IEnumerable<Brick> bricks)
        {
            // Keeps the bricks' enumeration order, and ToList walks the enumerable once into a new
            // list.
            return bricks.Select(b => CreateSerializedBrick(b)).ToList();
        }

        public static SerializedBrick CreateSerializedBrick(Brick brick)
        {
            BrickShapeAndColor brickData = new BrickShapeAndColor();
            var brickShapeAndColorBinding = brick.GetComponent<BrickShapeAndColorDefaultValueRootBinding>();
            brickData = brickShapeAndColorBinding.Data;

            // A brick with no configuration falls back to the binding's default value, so every
            // serialized brick still gets a shape id.
            if (!brickData.HasBrickConfiguration)
            {
                //! For invalid bricks set the default (e.g. for ghost bricks)
                brickData = brickShapeAndColorBinding.DefaultValue;
            }
            
            // A null color is stored as -1. Position is stored from an integer grid position, and
            // loading rounds it back with RoundToInt, so it survives the round trip exactly.
            return new SerializedBrick()
            {
                LegoBrickId = brickData.brickConfiguration.LegoId,
                LegoColorId = brickData.brickColor?.LegoId ?? -1,
                Position = (Vector3)brick.ConstructionSpotSpacePosition,
                Rotation = brick.ConstructionSpotSpaceRotation,
                NonPaletteBrickId = brick.ConstructionSpot.GetNonPaletteBrickId(brick),
                BrickValid = brick.IsBrickActive,
            };
        }

        /// <summary>
        /// The caller's sandboxModeOn is passed to the instantiator, while the local sandbox flag
        /// only decides whether stored invalid bricks are forced valid.
        /// </summary>
        public static void RuntimeLoadSerializedConstruction(SerializedConstruction construction, ConstructionSpot constructionSpot, bool sandboxModeOn)
        {
            // Stays false on the early returns, so loading a null construction leaves the spot
            // empty and marked unfinished.
            bool finished = false;
            try
            {
                RuntimeLoadSerializedConstructionBegan?.Invoke(constructionSpot);
            
                if (constructionSpot == null)
                {
                    Debug.LogWarning($"[ConstructionSerializer] Unable to load construction {construction.Name.Quoted()}. constructionSpot == null");
                    return;
                }

                // The spot is cleared before the null-construction check, so passing null empties
                // the spot.
                BrickInstantiator.ClearConstruction(constructionSpot, false);

                if (construction == null)
                {
                    return;
                }
            
                finished = construction.Finished;
                // When the construction's name is "Default", every brick is instantiated as valid
                // whatever its stored BrickValid flag says.
                bool sandbox = construction.Name == "Default";

                foreach (var serializedBrick in construction.Bricks)
                {
                    BrickShapeAndColor brickData;

                    // TryInstantiateBrickAtSpot
                    if (!string.IsNullOrWhiteSpace(serializedBrick.NonPaletteBrickId))
                    {
                        // A non-palette brick is never instantiated here. The spot's existing
                        // brick with that id is only moved and rotated, and an unknown id is
                        // skipped without a log.
                        var nonPaletteBrick = constructionSpot.GetNonPaletteBrickById(serializedBrick.NonPaletteBrickId);
                        if (nonPaletteBrick == null)
                        {
                            continue;
                        }
                        
                        nonPaletteBrick.ConstructionSpotSpaceRotation = serializedBrick.Rotation;
                        // Rounds to the grid, for example (2.6, 0, -1.4) becomes (3, 0, -1).
                        nonPaletteBrick.ConstructionSpotSpacePosition = Vector3Int.RoundToInt(serializedBrick.Position);
                        continue;
                    }

                    brickData = PlayModeBrickShapeAndColorCreator.Create(serializedBrick);
                    // The per-brick try lets one failing brick log an error while the loop goes on
                    // with the rest.
                    try
                    {
                        Brick instantiatedBrick;
                        if (!BrickInstantiator.TryInstantiateBrickAtSpot(constructionSpot, sandboxModeOn,
                                                                         brickData, Vector3Int.RoundToInt(serializedBrick.Position),
                                                                         serializedBrick.Rotation, sandbox || serializedBrick.BrickValid, out instantiatedBrick))
                        {
                            // A false result, for example when the palette cannot supply the
                            // brick, is only a warning and the load continues.
                            Debug.LogWarning($"[ConstructionSerializer] Unable to instantiate brick {serializedBrick.LegoBrickId.Quoted()}. Enough in Palette?");
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError($"[ConstructionSerializer] Error instantiating brick {serializedBrick.LegoBrickId.Quoted()}\n{e}");
                    }
                }
            }
            finally
            {
                // Ended fires before this call sets the finished binding, so its handlers still
                // see the binding's earlier value. A null spot skips the binding.
                RuntimeLoadSerializedConstructionEnded?.Invoke(constructionSpot);
                if (constructionSpot != null)
                {
                    constructionSpot.ConstructionFinishedBinding.SetImmediate(finished);
                }
            }
        }
        
        
        /// <summary>
        /// Ghost bricks bypass BrickInstantiator and the palette. Each one is a fresh ghost prefab
        /// parented to the given transform, positioned in spot space.
        /// </summary>
        public static void RuntimeLoadGhostConstruction(SerializedConstruction construction, Transform parent)
        {
            if (construction == null)
            {
                return;
            }
            
            // The lock covers the whole loop and is released by using even if a brick throws
            // outside the inner try.
            using (Initializer.Lock())
            {
                foreach (var serializedBrick in construction.Bricks)
                {
                    // Non-palette bricks are skipped, because ghosts only exist for bricks built
                    // from a configuration.
                    if (!string.IsNullOrWhiteSpace(serializedBrick.NonPaletteBrickId))
                    {
                        CSDebug.LogWarning("Brick is a ModifyableLevelBrick and thus ignored when creating ghost construction", parent);
                        continue;
                    }
                    
                    BrickShapeAndColor brickData = PlayModeBrickShapeAndColorCreator.Create(serializedBrick);
                    
                    // TryInstantiateGhostBrick
                    var ghostPrefab = brickData.brickConfiguration.GhostPrefab;
                    try
                    {
                        var brickObject = GameObjectHelper.Instantiate(ghostPrefab, parent);

                        var brick = brickObject.GetComponent<Brick_Base>();
                        
                        var binding = brickObject.GetComponent<RootBinding<BrickShapeAndColor>>();
                        // The shape and color are set on the ghost before its position and
                        // rotation.
                        binding.SetImmediate(brickData);

                        brick.ConstructionSpotSpacePosition = Vector3Int.RoundToInt(serializedBrick.Position);
                        brick.ConstructionSpotSpaceRotation = serializedBrick.Rotation;
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError($"[ConstructionSerializer] Error instantiating ghostBrick {brickData.Quoted()}\n{e}");
                    }
                }
            }
        }
    }
}
