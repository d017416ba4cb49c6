namespace ZALVETIA.Essentials
{
    public enum CallResult
    {
        /// <summary>
        /// Working is the default value, so an unset result reads as still in progress.
        /// </summary>
        Working,
        Ok,
        Error
    }
}
