/*
 * Match visibility specialised to bindings of minigames, with no added behaviour.
 */
namespace TelroDex.Minigames
{
    public class MinigameMatchVisibility : ServiceBindingMatchVisibility<AMinigame> { }
}
