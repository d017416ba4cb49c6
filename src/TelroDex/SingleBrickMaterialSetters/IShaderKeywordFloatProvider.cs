/*
 * Supplies a ShaderKeywordFloat through a single Get call.
 */
namespace TelroDex.SingleBrickMaterialSetters
{
    public interface IShaderKeywordFloatProvider
    {
        ShaderKeywordFloat Get();
    }
}
