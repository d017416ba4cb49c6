/*
 * Parse names of the empty and diorama-face vertices within tile names.
 */
namespace TelroDex
{
    public class MarchingCubeVertexConfigurationParseName
    {
        public const string empty = "A";
        public const string dioramaFace = "X";
    }
}
