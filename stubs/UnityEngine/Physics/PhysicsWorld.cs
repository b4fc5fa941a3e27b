// Stand-in for the Unity engine: the physics step. After each FixedUpdate pass it lets the stand-ins that move
// bodies (the character motor) move them, then raises OnTriggerEnter / OnTriggerStay / OnTriggerExit between
// overlapping colliders where one is a trigger and one moves (it has moved since a step saw it, or a stand-in moves it);
// an object and its children count as one body.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        static bool hooked;
        /// Raised at the start of each physics step, before the trigger checks.
        internal static event Action Simulating;

        static readonly Dictionary<Collider, Bounds> lastBounds = new Dictionary<Collider, Bounds>(ReferenceEqualityComparer.Instance);
        static readonly HashSet<Collider> moving = new HashSet<Collider>(ReferenceEqualityComparer.Instance);
        static Dictionary<(int, int), (Collider, Collider)> touching = new Dictionary<(int, int), (Collider, Collider)>();

        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            StandIn.Host.FixedStepped += Step;
            StandIn.Host.Resetting += Clear;
        }

        static void Clear()
        {
            lastBounds.Clear();
            moving.Clear();
            touching.Clear();
        }

        internal static IEnumerable<Collider> Live() => Object.FindObjectsOfType<Collider>().Where(c => c.Live);

        internal static IEnumerable<Collider> Query(int layerMask, QueryTriggerInteraction triggers)
            => Live().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0
                                 && !(c.isTrigger && triggers == QueryTriggerInteraction.Ignore));

        static void Step()
        {
            Simulating?.Invoke();

            Collider[] colliders = Live().ToArray();
            var bounds = new Bounds[colliders.Length];
            for (int i = 0; i < colliders.Length; i++)
            {
                Collider c = colliders[i];
                bounds[i] = c.bounds;
                if (lastBounds.TryGetValue(c, out Bounds before) && (before.center != bounds[i].center || before.size != bounds[i].size))
                    moving.Add(c);
                lastBounds[c] = bounds[i];
            }
            foreach (Collider gone in lastBounds.Keys.Where(c => c.destroyed).ToArray())
            {
                lastBounds.Remove(gone);
                moving.Remove(gone);
            }

            var now = new Dictionary<(int, int), (Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (!Moves(a) && !Moves(b)) continue;
                    // Parts of one body (one object and its children) do not trigger each other.
                    if (a.transform.IsChildOf(b.transform) || b.transform.IsChildOf(a.transform)) continue;
                    if (!bounds[i].Intersects(bounds[j])) continue;
                    now[(a.GetInstanceID(), b.GetInstanceID())] = (a, b);
                }

            var previous = touching;
            touching = now;
            foreach (var pair in now) Send(pair.Value, previous.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in previous)
                if (!now.ContainsKey(pair.Key) && pair.Value.Item1.Live && pair.Value.Item2.Live) Send(pair.Value, "OnTriggerExit");
        }

        static bool Moves(Collider c) => c.movedByStandIn || moving.Contains(c);

        static void Send((Collider a, Collider b) pair, string message)
        {
            if (!pair.a.destroyed) pair.a.gameObject.SendMessage(message, pair.b, SendMessageOptions.DontRequireReceiver);
            if (!pair.b.destroyed) pair.b.gameObject.SendMessage(message, pair.a, SendMessageOptions.DontRequireReceiver);
        }
    }
}
