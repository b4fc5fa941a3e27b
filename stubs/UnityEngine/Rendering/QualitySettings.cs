// Stand-in for the Unity engine: QualitySettings, the quality levels (Unity's default six) and vsync.
using System;

namespace UnityEngine
{
    public static class QualitySettings
    {
        static readonly string[] levels = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int level = levels.Length - 1;

        static QualitySettings()
        {
            StandIn.Host.Resetting += () => { level = levels.Length - 1; vSyncCount = 1; };
        }

        public static string[] names => (string[])levels.Clone();
        /// 0: no vertical sync; 1 to 4: wait for that many vertical blanks.
        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = Math.Clamp(index, 0, levels.Length - 1);
    }
}
