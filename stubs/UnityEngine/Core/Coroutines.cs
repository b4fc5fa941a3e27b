// Stand-in for the Unity engine: coroutines and the instructions they yield.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object waitingOn;
        internal float resumeAt;
        internal int lastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
        internal bool Contains(IEnumerator routine) => stack.Contains(routine);

        /// True when what it waits on lets it go on at this point of the frame.
        internal bool Ready(Engine.Phase phase)
        {
            // A coroutine that was advanced this frame never resumes again in the same frame. So a
            // WaitForEndOfFrame yielded during Update waits until the next frame's end, whereas
            // Unity resumes it at the end of the same frame. Likewise, a WaitForFixedUpdate
            // resumes at most once per frame here, even when several fixed steps run.
            if (done || lastFrame == Time.frameCount) return false;
            switch (waitingOn)
            {
                case WaitForFixedUpdate _: return phase == Engine.Phase.Fixed;
                case WaitForEndOfFrame _: return phase == Engine.Phase.EndOfFrame;
                case WaitForSeconds _: return phase == Engine.Phase.Update && Time.time >= resumeAt;
                case Coroutine other: return phase == Engine.Phase.Update && other.done;
                case AsyncOperation op: return phase == Engine.Phase.Update && op.isDone;
                default: return phase == Engine.Phase.Update;
            }
        }

        internal void Advance()
        {
            lastFrame = Time.frameCount;
            while (!done)
            {
                if (owner == null || !owner.gameObject.activeInHierarchy) { done = true; return; }
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); done = true; return; }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                waitingOn = current;
                if (current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public partial class AsyncOperation : YieldInstruction
    {
        bool allowActivation = true;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get => allowActivation; set => allowActivation = value; }
        /// <summary>
        /// This is a plain event, so a handler added after Complete is never called; Unity calls
        /// such a late handler at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
