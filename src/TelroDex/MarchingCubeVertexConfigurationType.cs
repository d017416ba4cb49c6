/*
 * Internal vertex type codes; new MarchingCubeVertex instances start as empty.
 */
namespace TelroDex
{
    public class MarchingCubeVertexConfigurationType
    {
        public const string firstTerrain = "1";
        public const string empty = "0";
        public const string ambiguous = "z";
        public const string dioramaFace = "x";
    }
}
