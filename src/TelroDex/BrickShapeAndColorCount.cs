/*
 * Pairs a brick shape and color with its starting count and sandbox limit, and binds such an entry
 * to an integer. The binding gives either the entry's own count or the remaining count that
 * BrickSetHandler works out from placed bricks and sandbox mode.
 */
using ZALVETIA.Essentials;
using System;
using System.Collections;
using UnityEngine;

namespace TelroDex
{
    [Serializable]
    public class BrickShapeAndColorCount : DependencyObject
    {
        [SerializeField]
        BrickShapeAndColor shapeAndColor;
        public BrickShapeAndColor ShapeAndColor => shapeAndColor;
        [SerializeField]
        int count;
        public int Count => this.count;
        // Sets how many bricks can be spawned in Sandbox Mode (-1 if allow infinite amount)
        [SerializeField]
        int sandboxLimit = -1;
        public int SandboxLimit => this.sandboxLimit;

        public BrickShapeAndColorCount(BrickShapeAndColor shapeAndColor, int count, int sandboxLimit)
        {
            this.shapeAndColor = shapeAndColor;
            this.count = count;
            this.sandboxLimit = sandboxLimit;
        }

        /// <summary>
        /// Only the three serialized fields are passed to the new instance.
        /// </summary>
        public static BrickShapeAndColorCount Clone(BrickShapeAndColorCount original) {
            return new BrickShapeAndColorCount(original.shapeAndColor, original.count, original.sandboxLimit);
        }
    }

    public class BrickShapeAndColorCountToCountBinding : BindingToBinding<BrickShapeAndColorCount, int>
    {
        public enum CountType
        {
            Remaining,
            Initial
        }
        [SerializeField]
        CountType countType;
        [Injected]
        private BrickSetHandler brickSetHandler;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out brickSetHandler)
            );
        }

        /// <summary>
        /// Example: with count 10 and 3 placed palette bricks outside sandbox mode, Remaining gives
        /// 7 and Initial gives 10.
        /// </summary>
        protected override int GetData()
        {
            // An unknown count type, or an unbound source, gives 0.
            return !Source.IsBound
                ? 0
                : countType switch
                {
                    CountType.Remaining => brickSetHandler.GetRemainingBrickCount(Source.Data.ShapeAndColor),
                    CountType.Initial => Source.Data.Count,
                    _ => 0,
                };
        }
    }
}
