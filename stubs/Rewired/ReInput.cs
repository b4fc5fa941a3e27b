// Stand-in for the Rewired input system: ReInput, the players and the user data store. The actions
// and players come from the Rewired.Dev attributes on the game's constants (found by reflection
// over the loaded assemblies that use this library); each player other than the system player gets
// the keyboard, the mouse and one joystick with every default map from Resources/Rewired/maps.txt,
// the Default layout's maps enabled; the user data store keeps maps in a file under
// Application.persistentDataPath and is loaded at start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rewired.Data.Mapping;
using Rewired.Dev;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        /// Rewired's own id of the system player.
        const int SystemPlayerId = 9999999;

        static bool initialized;
        static List<InputAction> actions = new List<InputAction>();
        static List<Player> allPlayers = new List<Player>();
        static readonly HashSet<string> reportedMissing = new HashSet<string>();
        static bool hooked;

        public static bool isReady { get { Initialize(); return initialized; } }

        public static PlayerHelper players { get { Initialize(); return new PlayerHelper(); } }

        public static UserDataStore userDataStore { get { Initialize(); return new UserDataStore(); } }

        public sealed class PlayerHelper
        {
            public Player GetPlayer(int playerId)
            {
                var p = allPlayers.Find(x => x.id == playerId);
                if (p == null) Debug.LogError("Rewired: no player with id " + playerId);
                return p;
            }

            public Player GetPlayer(string name)
            {
                var p = allPlayers.Find(x => x.name == name);
                if (p == null) Debug.LogError("Rewired: no player named " + name);
                return p;
            }
        }

        internal static IList<InputAction> Actions => actions;
        internal static IList<Player> AllPlayers => allPlayers;

        internal static InputAction FindAction(int id)
        {
            Initialize();
            return actions.Find(a => a.id == id);
        }

        internal static InputAction FindAction(string name)
        {
            Initialize();
            var action = actions.Find(a => a.name == name);
            if (action == null && reportedMissing.Add(name ?? ""))
                Debug.LogError("Rewired: the action '" + name + "' does not exist");
            return action;
        }

        static void Initialize()
        {
            if (initialized) return;
            initialized = true;
            if (!hooked)
            {
                StandIn.Host.FrameEnded += EndFrame;
                StandIn.Host.Resetting += Reset;
                hooked = true;
            }

            var players = new List<(int id, string name)>();
            foreach (var field in ConstantFields())
            {
                var actionInfo = field.GetCustomAttribute<ActionIdFieldInfoAttribute>();
                if (actionInfo != null)
                    actions.Add(new InputAction { id = (int)field.GetValue(null), name = actionInfo.friendlyName, descriptiveName = actionInfo.friendlyName, categoryName = actionInfo.categoryName });
                var playerInfo = field.GetCustomAttribute<PlayerIdFieldInfoAttribute>();
                if (playerInfo != null)
                    players.Add(((int)field.GetValue(null), playerInfo.friendlyName));
            }

            foreach (var (id, name) in players)
            {
                var player = new Player(id, name);
                if (id != SystemPlayerId)
                {
                    player.controllers.keyboard = new Keyboard();
                    player.controllers.mouse = new Mouse();
                    player.controllers.joysticks.Add(new Joystick(0));
                    foreach (var template in MapData.DefaultMaps)
                    {
                        var map = template.Clone();
                        map.enabled = map.layoutId == 0;
                        player.maps.Add(map);
                    }
                }
                allPlayers.Add(player);
            }
            foreach (var player in allPlayers) MapData.LoadUserData(player);
        }

        /// The static fields of the types in the assemblies that use this library.
        static IEnumerable<FieldInfo> ConstantFields()
        {
            var self = typeof(ReInput).Assembly;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                if (assembly != self && !assembly.GetReferencedAssemblies().Any(n => n.Name == self.GetName().Name)) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                    foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                        yield return field;
            }
        }

        /// Remembers the axes' values for next frame's previous values and which controller was used last.
        static void EndFrame()
        {
            if (!initialized) return;
            MapData.RememberAxes();
            foreach (var player in allPlayers) player.controllers.UpdateLastActive();
        }

        static void Reset()
        {
            initialized = false;
            actions = new List<InputAction>();
            allPlayers = new List<Player>();
            reportedMissing.Clear();
            MapData.Reset();
        }
    }

    /// Saves and loads every player's controller maps in a file under Application.persistentDataPath.
    public class UserDataStore
    {
        public void Save()
        {
            foreach (var player in ReInput.AllPlayers) MapData.SaveUserData(player);
        }

        public void Load()
        {
            foreach (var player in ReInput.AllPlayers) MapData.LoadUserData(player);
        }
    }
}
