using System;
using ZALVETIA.Essentials;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelroDex
{
    public static class BrickInstantiator
    {
        public static bool isInstantiatingSandboxClone = false;

        public static bool TryInstantiateBrickAtSpot(ConstructionSpot constructionSpot, bool sandboxMode,
            BrickShapeAndColor brickShapeAndColor, Vector3Int constructionSpotSpacePosition,
            int constructionSpotSpaceRotation, bool brickValid, out Brick brick)
        {
            brick = null;

            bool isConstructionSpotInBuildMode = constructionSpot.IsSelectedAndInConstructionSpotBuildMode;
            if (isConstructionSpotInBuildMode == false)
            {
                if (constructionSpot.ReplicablesOnlySpot)
                    return true;

                if (!brickValid)
                {
                    return true;
                }
            }

            if (!brickShapeAndColor.HasBrickConfiguration)
            {
                Debug.LogWarning("BrickShapeAndColor without a shape (colour " + (brickShapeAndColor.brickColor?.name).Quoted() +
                    ") is invalid on Spot " + constructionSpot.name);
                return false;
            }

            if (sandboxMode == false)
            {
                var brickShapeCountByAvailability = constructionSpot.BrickSetHandler.Bricks;
                var brickShapeAndColorCount =
                    brickShapeCountByAvailability.FirstOrDefault(x =>
                        x.ShapeAndColor == brickShapeAndColor);
                if (brickShapeAndColorCount == null)
                {
                    CSDebug.LogWarning(
                        $"Brick is not in palette of ConstructionSpot {constructionSpot.name}: {brickShapeAndColor}");
                    return false;
                }

                int remainingBrickCount = constructionSpot.BrickSetHandler.GetRemainingBrickCount(brickShapeAndColorCount.ShapeAndColor);
                if (remainingBrickCount <= 0)
                {
                    CSDebug.LogWarning(
                        $"No bricks of this type left on ConstructionSpot {constructionSpot.name}: {brickShapeAndColor}");
                    return false;
                }
            }

			var prefab = isConstructionSpotInBuildMode
				? brickShapeAndColor.brickConfiguration.BuildPrefab
				: brickShapeAndColor.brickConfiguration.NavigatePrefab;
            var parent = constructionSpot.InstantiationParent;

            Brick_Base brickComponent;
            using (Initializer.Lock())
            {
                GameObject instance = GameObjectHelper.Instantiate(prefab, parent, name: prefab.name);
                instance.GetComponent<RootBinding<BrickShapeAndColor>>().SetImmediate(brickShapeAndColor);

                brickComponent = instance.GetComponent<Brick_Base>();
                brickComponent.ConstructionSpotSpacePosition = constructionSpotSpacePosition;
                brickComponent.ConstructionSpotSpaceRotation = constructionSpotSpaceRotation;
                if (isConstructionSpotInBuildMode)
                {
                    brick = brickComponent as Brick;
                }
            }

            if (isConstructionSpotInBuildMode)
            {
                constructionSpot.BrickRegistry.AddDistinct(brick);
            }
            else
            {
                constructionSpot.NavigateBrickRegistry.AddDistinct(brickComponent);
            }

            return true;
        }

        public static bool TryDestroyBrickOfSpot(ConstructionSpot constructionSpot, Brick brick, bool sandboxBrick = false)
        {
            if (constructionSpot.BrickRegistry.Elements.Contains(brick) == false)
            {
                if (AppStateHandler.ApplicationQuitting)
                    return false;
                Debug.LogError(
                    $"[BrickInstantiator] Tried to remove Brick which is not in BrickRegistry of ConstructionSpot. Id: {brick.brickId}");
                return false;
            }

#if !SANDBOX
            if (!constructionSpot.SandboxModeOn && !sandboxBrick)
            {
                var binding = brick.GetComponent<IBinding<BrickShapeAndColor>>();
                if (binding.IsBound)
                {
                    var brickShapeAndColor = binding.Data;
                    var brickShapeAndCount = constructionSpot.BrickSetHandler.Bricks.FirstOrDefault(x => x.ShapeAndColor == brickShapeAndColor);
                    if (brickShapeAndCount == null)
                    {
                        Debug.LogError(
                            $"[BrickInstantiator] Tried to remove Brick which is not in BrickConfig of ConstructionSpot. Id: {brick.brickId}");
                        return false;
                    }
                }
            }
#endif

            constructionSpot.BrickRegistry.Elements.Remove(brick);

            GameObjectHelper.DestroyImmediate(brick.gameObject);

            return true;
        }
        public static void ClearConstruction(ConstructionSpot constructionSpot, bool clearPalettes = false)
        {
            constructionSpot.BrickRegistry.Elements.RemoveAll(x => (clearPalettes || !x.InPalette) && x.AllowDeletion,
                x => GameObjectHelper.DestroyImmediate(x.gameObject));

            constructionSpot.NavigateBrickRegistry.Elements.RemoveAll(x => x,
                x => GameObjectHelper.DestroyImmediate(x.gameObject));

            constructionSpot.ClearConstruction();
        }
    }
}
