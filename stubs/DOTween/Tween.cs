// Stand-in for DOTween (DG.Tweening): Tween and Tweener. A tween waits its delay, takes its start
// value from the target when it starts, then eases toward the end value over its duration on the
// engine's frames (scaled time), restarting for each loop; at the end it calls OnComplete and dies.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public abstract class Tween
    {
        public object id;
        public object target;
        public TweenCallback onComplete;

        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal Ease ease = Ease.Unset;
        internal bool killed;
        internal int createdFrame;

        bool started;
        float elapsed;
        bool firstStep = true;

        public void Kill(bool complete = false)
        {
            if (killed)
                return;
            if (complete)
            {
                killed = true;
                if (!started)
                    Start();
                Apply(1f);
                onComplete?.Invoke();
                return;
            }
            killed = true;
        }

        protected abstract void Start();
        protected abstract void Apply(float easedPosition);

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        // One engine frame. A tween does not advance in the frame it was made in, since that
        // frame's time passed before it existed.
        internal void Step(float deltaTime)
        {
            if (killed)
                return;
            if (firstStep)
            {
                firstStep = false;
                if (createdFrame == Time.frameCount)
                    deltaTime = 0f;
            }
            elapsed += deltaTime;
            if (elapsed + 0.0001f < delay)
                return;
            if (!started)
            {
                started = true;
                Start();
            }

            // A ten-thousandth of a second of slack keeps float sums of frame times from adding a frame.
            float t = elapsed - delay + 0.0001f;
            if (duration <= 0f)
            {
                Finish();
                return;
            }
            int done = (int)Math.Floor(t / duration);
            if (loops >= 0 && done >= loops)
            {
                Finish();
                return;
            }
            Apply(EaseCurves.Evaluate(ease, Math.Min(1f, (t - done * duration) / duration)));
        }

        void Finish()
        {
            Apply(EaseCurves.Evaluate(ease, 1f));
            killed = true;
            onComplete?.Invoke();
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void SetFrom();
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        T startValue;
        T endValue;
        bool fromSet;

        public ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        // From(): the given value becomes the start, applied at once, and the current value the end.
        internal override void SetFrom()
        {
            T from = endValue;
            endValue = getter();
            startValue = from;
            fromSet = true;
            setter(from);
        }

        protected override void Start()
        {
            if (!fromSet)
                startValue = getter();
        }

        protected override void Apply(float easedPosition)
        {
            setter(lerp(startValue, endValue, easedPosition));
        }
    }
}
