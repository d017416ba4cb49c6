namespace TelroDex.Minigames
{
    /// <summary>
    /// Minigame whose state is saved in the profile under its Id.
    /// </summary>
    public interface IMinigame_PersistentData
    {
        string Id { get; }
        byte[] Serialize();
        void Deserialize(byte[] data);
    }
}
