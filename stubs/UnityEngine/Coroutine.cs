// Stand-in for UnityEngine.Coroutine, YieldInstruction, WaitForSeconds and AsyncOperation (Unity engine):
// coroutines resume from the frame loop (after Update) by frame and game time.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// Has no progress or completed event, unlike Unity's AsyncOperation; isDone turns true only
    /// when Complete runs.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete() => isDone = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> Running = new List<Coroutine>();

        internal MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        bool done;
        int waitFrame;
        double waitUntil;
        Coroutine waitFor;
        AsyncOperation waitOp;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            Running.Add(c);
            c.Advance();
            return c;
        }

        internal void Stop()
        {
            done = true;
            Running.Remove(this);
        }

        bool Ready => Engine.Frame >= waitFrame && Time.now + 1e-9 >= waitUntil
            && (waitFor == null || waitFor.done) && (waitOp == null || waitOp.isDone);

        internal static void Tick()
        {
            foreach (var c in Running.ToArray())
            {
                if (c.done) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { c.Stop(); continue; }
                if (c.Ready) c.Advance();
            }
        }

        void Advance()
        {
            waitFor = null; waitOp = null; waitUntil = 0;
            while (!done)
            {
                if (stack.Count == 0) { Stop(); return; }
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, owner); Stop(); return; }
                if (!moved) { stack.Pop(); continue; }
                waitFrame = Engine.Frame + 1;
                switch (top.Current)
                {
                    case IEnumerator nested: stack.Push(nested); continue;
                    case WaitForSeconds w: waitUntil = Time.now + w.seconds; return;
                    case Coroutine co: waitFor = co; return;
                    case AsyncOperation op: waitOp = op; return;
                    default: return;
                }
            }
        }
    }
}
