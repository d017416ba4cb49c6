using ZALVETIA.Essentials;

namespace TelroDex
{
    /// <summary>
    /// Binding from the MinifigureAnimatorUpdater service to a binding of the same type; the class
    /// adds nothing.
    /// </summary>
    public class MinifigureToMinifigureBinding : ServiceToBinding<MinifigureAnimatorUpdater, MinifigureAnimatorUpdater>
    {

    }
}
