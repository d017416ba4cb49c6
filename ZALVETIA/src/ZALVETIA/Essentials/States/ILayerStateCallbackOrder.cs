namespace ZALVETIA.Essentials.States
{
    /// <summary>
    /// Implemented by a StateManager listener's target to place it in a callback order group;
    /// lower orders are called first, listeners without it use 0.
    /// </summary>
    public interface ILayerStateCallbackOrder
    {
        int LayerStateCallbackOrder { get; }
    }
}
