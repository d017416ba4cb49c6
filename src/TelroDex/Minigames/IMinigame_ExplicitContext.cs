namespace TelroDex.Minigames
{
    /// <summary>
    /// Minigame the player plays in a context of its own, which can be aborted.
    /// </summary>
    public interface IMinigame_ExplicitContext
    {
        bool Aborted { get; }
        void Abort();
    }
}
