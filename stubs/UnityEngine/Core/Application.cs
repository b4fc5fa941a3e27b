// Stand-in for the Unity engine: Application. persistentDataPath comes from PERSISTENT_DATA_PATH, else a
// folder under the user's home; Quit ends the host's run.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Application
    {
        /// <summary>
        /// Always true in this stub, unlike Unity, which reports whether the player currently has
        /// focus.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused => true;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static string dataPath => AppContext.BaseDirectory;
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            StandIn.Host.QuitRequested = true;
        }
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
}
