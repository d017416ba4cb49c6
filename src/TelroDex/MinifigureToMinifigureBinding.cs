using ZALVETIA.Essentials;

namespace TelroDex
{
    /// <summary>
    /// Binding from the MinifigureAnimatorUpdater service to a binding of the same type, bound to
    /// the service itself.
    /// </summary>
    public class MinifigureToMinifigureBinding : ServiceToBinding<MinifigureAnimatorUpdater, MinifigureAnimatorUpdater>
    {
        protected override MinifigureAnimatorUpdater GetData() => Source;
    }
}
