/*
 * Declares a navigator that registers RewiredSelectable instances and exposes the currently
 * selected one.
 */
namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public interface IRewiredSelectablesNavigator
    {
        RewiredSelectable SelectedSelectable { get; }
        void Register(RewiredSelectable selectable);
        void Unregister(RewiredSelectable selectable);
    }
}
