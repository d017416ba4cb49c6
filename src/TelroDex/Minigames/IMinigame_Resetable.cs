/*
 * A minigame that can be reset through a single call.
 */
namespace TelroDex.Minigames
{
    public interface IMinigame_Resetable
    {
        void ResetMinigame();
    }
}
