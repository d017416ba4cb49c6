namespace ZALVETIA.AudioToolkit
{
    /// <summary>
    /// The channel a sound is played on; Auto leaves it to the item.
    /// </summary>
    public enum AudioChannelType
    {
        Auto,
        SoundEffect,
    }
}
