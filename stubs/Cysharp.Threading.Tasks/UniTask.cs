// Stand-in for Cysharp.Threading.Tasks.UniTask / UniTask<T> / UniTaskVoid (UniTask): awaits resume from the frame loop by game time.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Promise promise;

        internal UniTask(Promise promise) { this.promise = promise; }

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        public static UniTask Delay(int millisecondsDelay, CancellationToken cancellationToken) =>
            WaitSeconds(millisecondsDelay / 1000.0, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, CancellationToken cancellationToken = default) =>
            WaitSeconds(delayTimeSpan.TotalSeconds, cancellationToken);

        public static UniTask WaitForSeconds(float duration, CancellationToken cancellationToken) =>
            WaitSeconds(duration, cancellationToken);

        public static UniTask WaitUntil(Func<bool> predicate, CancellationToken cancellationToken) =>
            PlayerLoop.Add(predicate, cancellationToken);

        public static UniTask Yield() => PlayerLoop.Add(() => true, default);

        // Sums Time.deltaTime from the frame after the call, as the real Delay does.
        static UniTask WaitSeconds(double seconds, CancellationToken token)
        {
            double elapsed = 0;
            return PlayerLoop.Add(() => (elapsed += Time.deltaTime) >= seconds, token);
        }

        /// <summary>
        /// The same UniTask can be awaited again in this stub and gives its stored outcome each
        /// time, while a UniTask backed by a pooled source, such as one from an async method, can
        /// be awaited only once.
        /// </summary>
        public Awaiter GetAwaiter() => new Awaiter(promise);

        public UniTask<bool> SuppressCancellationThrow() => Suppress(this);

        static async UniTask<bool> Suppress(UniTask task)
        {
            try { await task; return false; }
            catch (OperationCanceledException) { return true; }
        }

        public void Forget()
        {
            var p = promise;
            p?.OnCompleted(() => PlayerLoop.Report(p.Fault));
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Promise promise;
            internal Awaiter(Promise promise) { this.promise = promise; }
            public bool IsCompleted => promise == null || promise.IsCompleted;
            public void GetResult() => promise?.ThrowIfFailed();
            public void OnCompleted(Action continuation) => promise.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => promise.OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Promise<T> promise;
        readonly T result;

        internal UniTask(Promise<T> promise) { this.promise = promise; result = default; }
        public UniTask(T result) { promise = null; this.result = result; }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> task;
            internal Awaiter(UniTask<T> task) { this.task = task; }
            public bool IsCompleted => task.promise == null || task.promise.IsCompleted;

            public T GetResult()
            {
                if (task.promise == null) return task.result;
                task.promise.ThrowIfFailed();
                return task.promise.Result;
            }

            public void OnCompleted(Action continuation) => task.promise.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => task.promise.OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }
}
