// Stand-in for UniTask's internal completion sources and player loop (Cysharp UniTask): plain, single thread.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal class Promise
    {
        const int Pending = 0, Succeeded = 1, Faulted = 2, Canceled = 3;
        int state;
        ExceptionDispatchInfo error;
        Action continuations;

        public bool IsCompleted => state != Pending;
        public Exception Fault => state == Faulted ? error.SourceException : null;

        public void SetResult() => Complete(Succeeded, null);
        public void SetCanceled() => Complete(Canceled, null);
        public void SetException(Exception e) =>
            Complete(e is OperationCanceledException ? Canceled : Faulted, ExceptionDispatchInfo.Capture(e));

        void Complete(int s, ExceptionDispatchInfo e)
        {
            if (state != Pending) return;
            state = s;
            error = e;
            var c = continuations;
            continuations = null;
            c?.Invoke();
        }

        /// <summary>
        /// Continuations are combined here, so several awaiters can wait on one promise, and one
        /// added after completion runs at once; a UniTask source holds a single continuation and
        /// throws InvalidOperationException on a second one.
        /// </summary>
        public void OnCompleted(Action continuation)
        {
            if (state != Pending) continuation();
            else continuations += continuation;
        }

        public void ThrowIfFailed()
        {
            if (state == Pending) throw new InvalidOperationException("UniTask is not completed yet.");
            if (state == Faulted || state == Canceled)
            {
                error?.Throw();
                throw new OperationCanceledException();
            }
        }
    }

    internal sealed class Promise<T> : Promise
    {
        public T Result;
        public void SetResult(T result) { Result = result; SetResult(); }
    }

    /// <summary>The pending-wait list, ticked on Engine.AfterUpdate; a wait is first checked in the frame after it began.</summary>
    internal static class PlayerLoop
    {
        sealed class Wait
        {
            public Promise Promise;
            public Func<bool> IsDone;
            public CancellationToken Token;
            public int Frame;
        }

        static readonly List<Wait> waits = new List<Wait>();

        static PlayerLoop()
        {
            StandIn.Engine.AfterUpdate += Tick;
            StandIn.Engine.Resetting += waits.Clear;
        }

        internal static UniTask Add(Func<bool> isDone, CancellationToken token)
        {
            var promise = new Promise();
            if (token.IsCancellationRequested) promise.SetCanceled();
            else waits.Add(new Wait { Promise = promise, IsDone = isDone, Token = token, Frame = StandIn.Engine.Frame });
            return new UniTask(promise);
        }

        static void Tick()
        {
            if (waits.Count == 0) return;
            var batch = waits.ToArray();
            waits.Clear();
            foreach (var w in batch)
            {
                try
                {
                    if (w.Token.IsCancellationRequested) w.Promise.SetCanceled();
                    else if (StandIn.Engine.Frame == w.Frame) waits.Add(w);
                    else if (w.IsDone()) w.Promise.SetResult();
                    else waits.Add(w);
                }
                catch (Exception e)
                {
                    if (w.Promise.IsCompleted) Debug.LogException(e);
                    else w.Promise.SetException(e);
                }
            }
        }

        internal static void Report(Exception e)
        {
            if (e != null && !(e is OperationCanceledException)) Debug.LogException(e);
        }
    }
}
