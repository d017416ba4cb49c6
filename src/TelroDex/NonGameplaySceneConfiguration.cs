/*
 * Scene configuration whose IsGameplayScene answer is always false.
 */
namespace TelroDex
{
    public class NonGameplaySceneConfiguration : ISceneConfiguration
    {
        bool ISceneConfiguration.IsGameplayScene => false;
    }
}
