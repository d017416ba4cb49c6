using System;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Attributes:
    /// Do not mix different types of bindings on the same object. The BindingAttribute must have 
    /// all the same properties in each of it's instances. If you use bindings of different types
    /// on the same object you must switch out the behaviour depending on what binding type you
    /// are using.
    /// </summary>
    internal static class Binding
    {
        /// <summary>
        /// The behaviour implements this function to determine which data to return to Value.
        /// </summary>
        public static Func<IBinding, Data> CheckDataToReturn;

        /// <summary>
        /// Chooses which side of a binding's data Value returns. The choice is made through
        /// CheckDataToReturn.
        /// </summary>
        public enum Data
        {
            Previous,
            Current
        }
    }

    /// <summary>
    /// Events raised over a binding's lifetime, from initialization to dirty data.
    /// </summary>
    public enum BindingEventType
    {
        Initialized,
        UpdateDataCurrent,
        ClearPrevious,
        DataIsDirty
    }
}
