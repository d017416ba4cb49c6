// Stand-in for the Razer Chroma SDK's Unity plugin (namespace ChromaSDK): the keyboard key ids.
namespace ChromaSDK
{
    public static class Keyboard
    {
        /// <summary>
        /// A key's row in the high byte and its column in the low byte.
        /// </summary>
        public enum RZKEY
        {
            RZKEY_INVALID = 0xFFFF
        }
    }
}
