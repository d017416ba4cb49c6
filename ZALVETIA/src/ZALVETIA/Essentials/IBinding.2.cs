/*
 * Binding interfaces: a binding is a dependency object that reports whether it is bound or
 * changing and raises data-change events. The generic form adds typed data and passes the before
 * and after values.
 */
namespace ZALVETIA.Essentials
{
    public delegate void OnBindingDataChanged(bool wasBoundBefore);
    public delegate void OnBindingDataChanged<T>(T before, T after);

    public interface IBinding : IDependencyObject
    {
        event OnBindingDataChanged OnDataChanged;
        bool IsBound { get; }
        bool IsChanging { get; }
    }

    public interface IBinding<T> : IBinding, IDependencyObject
    {
        #region Events
        event OnBindingDataChanged<T> DataChanged;
        #endregion

        #region Properties
        T Data { get; }
        #endregion
    }
}
