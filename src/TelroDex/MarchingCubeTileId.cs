/*
 * A tile id pairs a bottom and a top string of vertex types. GetMatch compares a candidate against
 * eight variants built on first use: four quarter-turn shifts of the id, then four of its reversed
 * strings, so the matching index yields the rotation count and mirror flag.
 * MarchingCubeTileIdCacher keeps a static per-tile list of ids and builds it through
 * MarchingCubeTileIdVariantCreator on a miss; the cache lasts until Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRel;

namespace TelroDex
{
    [Serializable]
    public class MarchingCubeTileId
    {
        public readonly string bottom;
        public readonly string top;

        private List<string> variations;

        public MarchingCubeTileId(string bottom, string top)
        {
            this.bottom = bottom;
            this.top = top;
        }

        public const char separator = ',';

        public bool GetMatch(string id, out int rotationSteps, out bool isMirrored)
        {
            if (variations == null)
            {
                variations = new List<string>();
                AddVariations();
            }

            for (int i = 0; i < variations.Count; i++)
            {
                var variation = variations[i];
                // The first equal variant wins, so for symmetric ids the unmirrored match with the
                // fewest steps is returned.
                if (variation == id)
                {
                    if (i < 4)
                    {
                        isMirrored = false;
                        rotationSteps = i;
                    }
                    else
                    {
                        isMirrored = true;
                        // Indices 4 to 7 are the mirrored set, so i % 4 gives steps 0 to 3.
                        rotationSteps = i % 4;
                    }

                    return true;
                }
            }
            
            isMirrored = false;
            rotationSteps = 0;
            return false;
        }

        private void AddVariations()
        {
            // The profiling scope is disposed when the method returns, so it covers both passes.
            using var __ = TordeRelProfiling.Profile("MarchingCubeTileId.AddVariations");
            AddRotatedVariations(bottom, top);
            // Reversing both strings gives the mirrored id, which is then rotated like the
            // original.
            var mirroredBottom = ReverseString(bottom);
            var mirroredTop = ReverseString(top);

            AddRotatedVariations(mirroredBottom, mirroredTop);
        }

        private void AddRotatedVariations(string bottom, string top)
        {
            variations.Add(bottom + separator + top);

            for (int i = 0; i < 3; i++)
            {
                bottom = ShiftString(bottom);
                top = ShiftString(top);

                // For bottom "0011" the added bottoms are "0011", "0110", "1100" and "1001", each
                // shift moving the first character to the end.
                variations.Add(bottom + separator + top);
            }
        }

        private static string ReverseString(string str)
        {
            char[] charArray = str.ToCharArray();
            Array.Reverse(charArray);

            return new string(charArray);
        }

        /// <summary>
        /// Needs a non-empty string; "abcd" becomes "bcda".
        /// </summary>
        private static string ShiftString(string t) => t[1..] + t[0];

        public override string ToString()
        {
            return bottom + separator + top;
        }
    }

    public static class MarchingCubeTileIdCache
    {
        /// <summary>
        /// Keyed by tile instance and shared by every caller until Clear.
        /// </summary>
        private static readonly Dictionary<MarchingCubeTile, List<MarchingCubeTileId>> idCache =
            new Dictionary<MarchingCubeTile, List<MarchingCubeTileId>>();

        public static void Clear() => idCache.Clear();

        public static bool TryGetValue(MarchingCubeTile marchingCubeTile, out List<MarchingCubeTileId> cachedIds) =>
            idCache.TryGetValue(marchingCubeTile, out cachedIds);

        public static void SetIds(MarchingCubeTile marchingCubeTile, List<MarchingCubeTileId> ids)
        {
            idCache[marchingCubeTile] = ids;
        }
    }

    public static class MarchingCubeTileIdCacher
    {
        public static void Clear() => MarchingCubeTileIdCache.Clear();

        public static List<MarchingCubeTileId> GetIds(MarchingCubeTile marchingCubeTile,
            MarchingCubeVertexConfigurationContainer vertexConfigurationContainer)
        {
            // On a hit the container is not consulted, so the ids stay those built with the
            // container of the first call.
            if (MarchingCubeTileIdCache.TryGetValue(marchingCubeTile, out var cachedIds))
            {
                return cachedIds;
            }

            var ids = MarchingCubeTileIdVariantCreator.CreateIdVariants(marchingCubeTile.name,
                vertexConfigurationContainer);

            MarchingCubeTileIdCache.SetIds(marchingCubeTile, ids);
            return ids;
        }
    }
}
