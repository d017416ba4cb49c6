/*
 * A minigame that reports whether it has been finished.
 */
namespace TelroDex.Minigames
{
    public interface IMinigame_Finishable
    {
        bool Finished { get; }
    }
}
