namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Implement this class for Monobehaviours that can be singletons
    /// </summary>
    public interface ISingletonMonoBehaviour
    {
        /// <summary>
        /// A type can be singleton-capable while this instance reports false.
        /// </summary>
        bool IsSingletonObject { get; }
    }
}
