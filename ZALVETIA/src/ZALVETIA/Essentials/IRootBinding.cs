namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Allows the root transform binding to inform it's dependents of the new data
    /// </summary>
    public interface IRootBinding
    {
        /// <summary>
        /// data is an untyped object, so implementers cast it to what their dependents expect.
        /// </summary>
        void SetData(object data);
    }
}
