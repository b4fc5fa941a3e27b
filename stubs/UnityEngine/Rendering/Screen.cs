// Stand-in for the Unity engine: the display side of Screen (its resolutions and full-screen mode) and
// Resolution. The stand-in's display is a 1920x1080 monitor at 60 Hz and the game's window always fills it
// (Screen.width and height stay 1920x1080); SetResolution keeps the full-screen mode asked for.
using System.Globalization;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString()
            => width.ToString(CultureInfo.InvariantCulture) + " x " + height.ToString(CultureInfo.InvariantCulture)
               + " @ " + refreshRate.ToString(CultureInfo.InvariantCulture) + "Hz";
    }

    public static partial class Screen
    {
        static readonly Resolution[] modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        static Screen()
        {
            StandIn.Host.Resetting += () => fullScreenMode = FullScreenMode.FullScreenWindow;
        }

        /// The display's modes, smallest first.
        public static Resolution[] resolutions => (Resolution[])modes.Clone();
        /// The desktop's resolution.
        public static Resolution currentResolution => modes[modes.Length - 1];
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
            => fullScreenMode = fullscreenMode;
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) => SetResolution(width, height, fullscreenMode, 0);
        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, 0);
    }
}
