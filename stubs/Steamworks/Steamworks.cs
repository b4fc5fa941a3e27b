// Stand-in for Steamworks.NET (namespace Steamworks): the Steam client API answered locally. Init always succeeds;
// the persona name is the system user's name; achievements set are kept in a file under persistentDataPath
// (steam_achievements.txt, one achievement name a line) when stats are stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    public static class SteamAPI
    {
        static bool hooked;
        internal static bool IsInitialized { get; private set; }

        public static bool Init()
        {
            if (!hooked)
            {
                hooked = true;
                StandIn.Host.Resetting += Shutdown;
            }
            SteamUserStats.Load();
            IsInitialized = true;
            return true;
        }

        public static void RunCallbacks() { }

        public static void Shutdown() => IsInitialized = false;
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => Environment.UserName;
    }

    public static class SteamUserStats
    {
        static readonly SortedSet<string> achieved = new SortedSet<string>(StringComparer.Ordinal);

        static string FilePath => Path.Combine(Application.persistentDataPath, "steam_achievements.txt");

        internal static void Load()
        {
            achieved.Clear();
            if (File.Exists(FilePath))
                foreach (string line in File.ReadAllLines(FilePath).Where(l => l.Trim() != "")) achieved.Add(line.Trim());
        }

        /// Marks the achievement as unlocked; StoreStats keeps it. False before SteamAPI.Init.
        public static bool SetAchievement(string pchName)
        {
            if (!SteamAPI.IsInitialized || string.IsNullOrEmpty(pchName)) return false;
            achieved.Add(pchName);
            return true;
        }

        /// Writes the unlocked achievements to the file. False before SteamAPI.Init.
        public static bool StoreStats()
        {
            if (!SteamAPI.IsInitialized) return false;
            File.WriteAllLines(FilePath, achieved);
            return true;
        }
    }
}
