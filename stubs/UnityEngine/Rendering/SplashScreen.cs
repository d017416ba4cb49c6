// Stand-in for UnityEngine.Rendering.SplashScreen: the player shows no splash screen, so it has always finished.
namespace UnityEngine.Rendering
{
    public static class SplashScreen
    {
        public static bool isFinished => true;
    }
}
