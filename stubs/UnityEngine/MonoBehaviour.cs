// Stand-in for the Unity engine: scripts and their coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// Runs the routine at once up to its first yield, as Unity does.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The routine starts even when the object is inactive; Unity refuses to start a
            // coroutine on an inactive object and logs an error.
            var coroutine = new Coroutine(this, routine);
            this.coroutines.Add(coroutine);
            coroutine.Advance(Coroutine.Phase.Start);
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var method = this.GetType().GetMethod(methodName, Frames.Flags, null, Type.EmptyTypes, null);
            return this.StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in this.coroutines.ToArray())
            {
                if (c.Routine == routine)
                {
                    c.Stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (var c in this.coroutines.ToArray())
            {
                c.Stop();
            }
        }

        public void Invoke(string methodName, float time)
        {
            // Invoke runs here as a coroutine, so StopCoroutine and StopAllCoroutines cancel it;
            // in Unity they do not, and only CancelInvoke does.
            this.StartCoroutine(this.InvokeLater(methodName, time));
        }

        private IEnumerator InvokeLater(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Frames.Call(this, methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            this.until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting => Time.realtimeSinceStartup < this.until;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext()
        {
            return this.keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !this.predicate();
    }

    /// <summary>
    /// A running routine; Frames resumes it at the point its last yield asked for.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Start, Update, FixedUpdate, EndOfFrame }

        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private Phase waitPhase;
        private float resumeAt;
        private Coroutine waitingOn;
        private CustomYieldInstruction custom;
        private int lastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.Routine = routine;
            this.stack.Push(routine);
        }

        internal IEnumerator Routine { get; }

        internal bool Finished { get; private set; }

        internal void Stop()
        {
            this.Finished = true;
            this.owner.coroutines.Remove(this);
        }

        /// <summary>
        /// Resumes the routine if what it waits for is met in this phase of the frame.
        /// </summary>
        internal void Advance(Phase phase)
        {
            if (this.Finished)
            {
                return;
            }
            if (phase != Phase.Start)
            {
                if (this.waitingOn != null || this.custom != null)
                {
                    if (phase != Phase.Update || (this.waitingOn != null && !this.waitingOn.Finished) || (this.custom != null && this.custom.keepWaiting))
                    {
                        return;
                    }
                }
                else if (phase != this.waitPhase || Time.time < this.resumeAt)
                {
                    return;
                }
                if (phase == Phase.Update && this.lastFrame == Time.frameCount)
                {
                    return;
                }
            }
            this.lastFrame = Time.frameCount;
            this.waitingOn = null;
            this.custom = null;
            this.resumeAt = 0;
            this.waitPhase = Phase.Update;
            while (this.stack.Count > 0)
            {
                var top = this.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    this.Stop();
                    return;
                }
                if (!more)
                {
                    this.stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        this.resumeAt = Time.time + wait.seconds;
                        return;
                    case WaitForFixedUpdate _:
                        this.waitPhase = Phase.FixedUpdate;
                        return;
                    case WaitForEndOfFrame _:
                        this.waitPhase = Phase.EndOfFrame;
                        return;
                    case Coroutine other:
                        this.waitingOn = other;
                        return;
                    case CustomYieldInstruction customYield:
                        this.custom = customYield;
                        return;
                    case AsyncOperation operation:
                        this.custom = new WaitUntil(() => operation.isDone);
                        return;
                    case IEnumerator nested:
                        this.stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
            this.Stop();
        }
    }
}
