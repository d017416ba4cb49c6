/*
 * Reports whether a scene configuration marks a gameplay scene.
 */
namespace TelroDex
{
    public interface ISceneConfiguration
    {
        bool IsGameplayScene { get; }
    }
}
