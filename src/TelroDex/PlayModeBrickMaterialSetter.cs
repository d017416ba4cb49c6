/*
 * Sets a brick's renderer to the cached material for the color in its shape-and-color binding.
 * SetMaterials reads the binding once, at call time. An unbound binding, a composite mesh or a
 * missing color leaves the renderer unchanged, and the first and last of these also log an error.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class PlayModeBrickMaterialSetter
    {
        private readonly Brick brick;
        private readonly IBinding<BrickShapeAndColor> brickShapeAndColorBinding;
        private readonly BrickColorMaterialCacher brickColorMaterialCacher;

        public PlayModeBrickMaterialSetter(Brick brick, IBinding<BrickShapeAndColor> brickShapeAndColorBinding, BrickColorMaterialCacher brickColorMaterialCacher)
        {
            this.brick = brick;
            this.brickShapeAndColorBinding = brickShapeAndColorBinding;
            this.brickColorMaterialCacher = brickColorMaterialCacher;
        }
        
        public void SetMaterials()
        {
            if (!brickShapeAndColorBinding.IsBound)
            {
                // The binding is passed as log context only when it is a MonoBehaviour; otherwise
                // the context is null.
                Debug.LogError("brickShapeAndColorBinding is not bound!", brickShapeAndColorBinding as MonoBehaviour);
                return;
            }
            var brickShapeAndColor = brickShapeAndColorBinding.Data;
            InitializeMaterials(brickShapeAndColor);
        }

        private void InitializeMaterials(BrickShapeAndColor brickShapeAndColor)
        {
            // Composite meshes return before the color is even checked, so they never log the
            // missing-color error.
            if (brickShapeAndColor.brickConfiguration.MeshConfiguration.IsComposite)
                return;
            
            var brickColor = brickShapeAndColor.brickColor;
            if (brickColor == null)
            {
                Debug.LogError("BrickShapeAndColor.brickColor is not set!", brickShapeAndColorBinding as MonoBehaviour);
                return;
            }

            // The material comes from the cacher for this color rather than being built here.
            var material = brickColorMaterialCacher.GetOrCreateMaterial(brickColor);
            var materials = new[] { material };
            // Assigning a one-element array replaces every material slot on the renderer with this
            // single material.
            brick.VisualRenderer.materials = materials;
        }
    }
}
