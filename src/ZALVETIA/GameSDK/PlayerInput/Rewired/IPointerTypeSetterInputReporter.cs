namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    /// <summary>
    /// This interface is used to tell a <see cref="PointerTypeManager"/> that it should set its <see cref="PointerTypeManager"/> to "<see cref="PointerTypeManager.PointerType.CONTROLLER"/>" or "<see cref="PointerTypeManager.PointerType.TOUCH"/>.
    /// To register a <see cref="IPointerTypeSetterInputReporter"/> to its <see cref="PointerTypeManager"/> instance, it needs to implement the interface and register itself to <see cref="PointerTypeManager.pointerTypeSetterInputReporters"/>
    /// </summary>
    public interface IPointerTypeSetterInputReporter
    {
        /// <summary>
        /// Indicates whether the Reporter found an active SourceInput and wants the <see cref="PointerTypeManager"/> to set its <see cref="PointerTypeManager.PointerType"/> to "<see cref="PointerTypeManager.PointerType.CONTROLLER"/>" or "<see cref="PointerTypeManager.PointerType.TOUCH"/>.
        /// </summary>
        bool HasActiveInputInFrame(out PointerTypeManager.PointerType pointerType);
    }
}
