/*
 * Expands a tile name into every concrete tile id it stands for. The name is split at '-' into
 * lower and upper layers, each layer at '_' into four corner blocks, and each block at ',' into
 * allowed parse names. Every parse name is replaced by its vertex type from the container. A
 * DigitalCounter over the eight corners then yields the combinations, each joined into a
 * MarchingCubeTileId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRel;
using TordeRel.DigitalCounter;

namespace TelroDex
{
    public static class MarchingCubeTileIdVariantCreator
    {
        public static List<MarchingCubeTileId> CreateIdVariants(string name,
            MarchingCubeVertexConfigurationContainer vertexConfigurationContainer)
        {
            GetLowerAndUpperLayer(name, out string lowerLayer, out string upperLayer);

            var lowerLayerVertexOptionBlocks = GetVertexOptionBlocks(lowerLayer);

            var lowerVertexOptions = GetVertexTypeOptions(vertexConfigurationContainer, lowerLayerVertexOptionBlocks);

            var upperLayerVertexOptionBlocks = GetVertexOptionBlocks(upperLayer);

            var upperVertexOptions = GetVertexTypeOptions(vertexConfigurationContainer, upperLayerVertexOptionBlocks);

            var ids = new List<MarchingCubeTileId>();

            CreateIdVariants(lowerVertexOptions, upperVertexOptions, ids);
            return ids;
        }

        private static readonly char[] minus = { '-' };

        public static void GetLowerAndUpperLayer(string name, out string lower, out string upper)
        {
            var nameParts = name.Split(minus);
            // The name must contain '-'; anything after a second '-' is ignored.
            lower = nameParts[0];
            upper = nameParts[1];
        }

        private static readonly char[] underscore = { '_' };

        public static IEnumerable<string> GetVertexOptionBlocks(string layer) =>
            layer.Split(underscore).Take(4);

        private static readonly char[] comma = { ',' };

        public static IEnumerable<string[]> GetVertexParseNameOptions(IEnumerable<string> vertexOptionBlocks) =>
            vertexOptionBlocks.Select(b => b.Split(comma)).ToList();

        private static List<string[]> GetVertexTypeOptions( 
            MarchingCubeVertexConfigurationContainer vertexConfigurationContainer,
            IEnumerable<string> vertexOptionBlocks)
        {
            return GetVertexParseNameOptions(vertexOptionBlocks).Select(vertexOptions =>
            {
                // The fresh arrays from Split are overwritten in place with types. The final
                // ToList runs this at once, so an unknown parse name throws here.
                for (var i = 0; i < vertexOptions.Length; i++)
                {
                    var vertexType = vertexConfigurationContainer.GetConfigurationByParseName(vertexOptions[i]);
                    if (vertexType == null)
                    {
                        throw new Exception($"Could not find configuration with name {vertexOptions[i]}");
                    }
                    vertexOptions[i] = vertexType.type;
                }

                return vertexOptions;
            }).ToList();
        }

        private static void CreateIdVariants(List<string[]> lowerVertexOptions, List<string[]> upperVertexOptions,
            List<MarchingCubeTileId> ids)
        {
            // Indices 0 to 3 take the lower corners and 4 to 7 the upper ones.
            var dimensions = new string[8][];
            for (int i = 0; i < 4; i++)
            {
                dimensions[i] = lowerVertexOptions[i];
            }

            for (int i = 4; i < 8; i++)
            {
                dimensions[i] = upperVertexOptions[i - 4];
            }

            foreach (var counter in new DigitalCounter<string>(dimensions))
            {
                // Each counter value holds one choice per corner: the first four join into the
                // bottom string and the last four into the top.
                var lower = string.Join("", counter[..4]);
                var upper = string.Join("", counter[4..8]);
                ids.Add(new MarchingCubeTileId(lower, upper));
            }
        }
    }
}
