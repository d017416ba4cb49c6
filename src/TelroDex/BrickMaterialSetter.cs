/*
 * Applies a brick's color material once, when it awakes. After the brick, its shape-and-color
 * binding and the material cacher are found, they are handed to PlayModeBrickMaterialSetter and
 * SetMaterials is called.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// An order above the default of zero makes Unity run this script's callbacks after
    /// default-order scripts; ExecuteAlways also runs it in edit mode.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    [ExecuteAlways]
    public class BrickMaterialSetter : InitializationBehaviour
    {
        [Injected] private Brick brick;
        [Injected] private IBinding<BrickShapeAndColor> brickShapeAndColorBinding;
        [Injected] private BrickColorMaterialCacher brickColorMaterialCacher;
        private PlayModeBrickMaterialSetter playModeBrickMaterialSetter;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out brick),
                GetService(out brickColorMaterialCacher),
                GetService(out brickShapeAndColorBinding));
            
            playModeBrickMaterialSetter = new PlayModeBrickMaterialSetter(brick, brickShapeAndColorBinding, brickColorMaterialCacher);
            playModeBrickMaterialSetter.SetMaterials();
        }
    }
}
