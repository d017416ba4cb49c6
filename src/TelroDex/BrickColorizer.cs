/*
 * Reads the brick's shape and color from a binding and applies the matching cached tinted material
 * to the brick's visual renderer whenever its services change.
 */
using ZALVETIA.Essentials;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Sets material colors on all bricks without any affect on the bricks type and shape.
    /// </summary>
    public class BrickColorizer : InitializationBehaviour
    {
        [Injected] IBinding<BrickShapeAndColor> brickShapeAndColorBinding;

        [Injected] Brick_Base brick;

        [Injected] BrickColorMaterialCacher brickColorMaterialCacher;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                this.GetService(out brickShapeAndColorBinding, null, false, true, true),
                this.GetService(out brickColorMaterialCacher, null, false, true, false),
                this.GetService(out brick, null, false, true, false)
            );
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            // The color is refreshed only when services change, with the binding's current data.
            UpdateColor(brick, brickShapeAndColorBinding.Data);
        }

        private void UpdateColor(Brick_Base brick, BrickShapeAndColor shapeAndColor)
        {
            if (brick == null)
                return;

            if (brick.VisualRenderer == null)
            {
                Debug.LogWarning($"[{nameof(BrickColorizer)}] No visualRenderer found on Brick", brick);
                return;
            }

            // Composite meshes are left untouched.
            if (shapeAndColor.brickConfiguration.MeshConfiguration.IsComposite)
                return;

            var color = shapeAndColor.brickColor;

            if (color == null)
            {
                Debug.LogWarning($"[{nameof(BrickColorizer)}] BrickColor on Brick is not set", brick);
                return;
            }

            // Assigns sharedMaterial, so every brick of one color uses the same cached material. A
            // failed cacher lookup assigns null.
            brick.VisualRenderer.sharedMaterial = brickColorMaterialCacher.GetOrCreateMaterial(color);
        }
    }
}
