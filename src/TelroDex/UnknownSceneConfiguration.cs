namespace TelroDex
{
    /// <summary>
    /// Fallback for invalid scenes and unrecognised prefixes.
    /// </summary>
    public class UnknownSceneConfiguration : ISceneConfiguration
    {
        bool ISceneConfiguration.IsGameplayScene => false;
    }
}
