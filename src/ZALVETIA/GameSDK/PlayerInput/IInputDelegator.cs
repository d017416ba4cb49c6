/*
 * Declares a paired register and unregister contract for input delegators.
 */
namespace ZALVETIA.GameSDK.PlayerInput
{
    public interface IInputDelegator
    {
        void Register();
        void UnRegister();
    }
}
