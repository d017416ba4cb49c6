/*
 * Returns the given sub-mesh type cacher unchanged as the source of template materials.
 */
namespace TelroDex.SingleBrickMeshAndColorSetters
{
    public static class ModeSubMeshTypeProviderProvider
    {
        public static ISubMeshTypeProvider GetSubMeshTypeProvider(BrickSubMeshTypeCacher brickSubMeshTypeCacher)
        {
            return brickSubMeshTypeCacher;
        }
    }
}
