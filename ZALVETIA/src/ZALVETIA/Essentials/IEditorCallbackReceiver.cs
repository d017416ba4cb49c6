namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Components that also set themselves up in the editor outside play mode.
    /// </summary>
    public interface IEditorCallbackReceiver
    {
        void InitializeEditMode() { }
        void DeInitializeEditMode() { }
    }
}
