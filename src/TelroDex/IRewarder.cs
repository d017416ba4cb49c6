namespace TelroDex
{
    /// <summary>
    /// Component that grants a reward when its sequence is played.
    /// </summary>
    public interface IRewarder
    {
        string GetSequenceReward();
    }
}
