namespace TelroDex
{
    /// <summary>
    /// Adds its own data, under its id, to the constructions saved for a spot.
    /// </summary>
    public interface ISpotConstructionMetaDataHandler
    {
        string HandlerId { get; }

        /// <summary>
        /// False when there is nothing to store.
        /// </summary>
        bool Serialize(ConstructionSpot spot, bool finished, out byte[] data);
    }
}
