/*
 * Scene configuration whose IsGameplayScene answer is always true.
 */
namespace TelroDex
{
    public class GameplaySceneConfiguration : ISceneConfiguration
    {
        bool ISceneConfiguration.IsGameplayScene => true;
    }
}
