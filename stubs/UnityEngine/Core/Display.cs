// Stand-in for UnityEngine.Display: the one display, rendering at the screen's size.
namespace UnityEngine
{
    public class Display
    {
        public static Display main { get; } = new Display();

        public int renderingWidth => Screen.width;

        public int renderingHeight => Screen.height;
    }
}
