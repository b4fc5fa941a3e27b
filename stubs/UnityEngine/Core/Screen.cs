// Stand-in for the Unity engine: Screen, a 1920x1080 display.
namespace UnityEngine
{
    public static partial class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}
