// Stand-in for DOTween (DG.Tweening): the DOTween entry point and the tween manager, which steps
// every live tween once a frame after the Update calls (StandIn.Host.Updated).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(new ValueTweener<Vector3>(getter, setter, endValue, duration, LerpVector3));
        }

        /// <summary>
        /// playingOnly is ignored here; in DOTween, true limits the result to matching tweens that
        /// are playing.
        /// </summary>
        public static List<Tween> TweensById(object id, bool playingOnly = false)
        {
            List<Tween> found = null;
            foreach (var t in tweens)
            {
                if (!t.killed && Equals(t.id, id))
                    (found ??= new List<Tween>()).Add(t);
            }
            return found;
        }

        internal static int KillTarget(object target, bool complete)
        {
            int count = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.killed && ReferenceEquals(t.target, target))
                {
                    t.Kill(complete);
                    count++;
                }
            }
            return count;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (!hooked)
            {
                hooked = true;
                StandIn.Host.Updated += Update;
                StandIn.Host.Resetting += () => tweens.Clear();
            }
            tween.createdFrame = Time.frameCount;
            tweens.Add(tween);
            return tween;
        }

        internal static Vector3 LerpVector3(Vector3 a, Vector3 b, float t) => a + (b - a) * t;

        internal static Color LerpColor(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in tweens.ToArray())
            {
                if (t.killed)
                    continue;
                // A tween whose target was destroyed dies quietly.
                if (t.TargetDestroyed)
                {
                    t.killed = true;
                    continue;
                }
                t.Step(dt);
            }
            tweens.RemoveAll(t => t.killed);
        }
    }
}
