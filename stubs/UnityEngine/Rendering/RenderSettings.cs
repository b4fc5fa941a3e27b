// Stand-in for the Unity engine: RenderSettings, the scene's lighting and fog settings (stored as set).
namespace UnityEngine
{
    /// <summary>
    /// Host's Resetting event puts every setting back to its initial value, including
    /// ExponentialSquared fog.
    /// </summary>
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public static class RenderSettings
    {
        static RenderSettings()
        {
            StandIn.Host.Resetting += Clear;
        }

        public static Light sun { get; set; }
        public static Material skybox { get; set; }
        public static Color ambientLight { get; set; }
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }

        static void Clear()
        {
            sun = null; skybox = null; ambientLight = default; fog = false;
            fogMode = FogMode.ExponentialSquared; fogColor = default; fogDensity = 0f;
        }
    }
}
