// Stand-in for Cysharp.Threading.Tasks.CompilerServices (UniTask): async method builders of UniTask, UniTask<T>, UniTaskVoid.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    // Boxes the state machine once, at its first pending await; the builder's copy inside the box keeps the same promise.
    internal sealed class StateMachineRunner<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        TStateMachine stateMachine;
        void Run() => stateMachine.MoveNext();

        internal static Action Get(ref Action moveNext, ref TStateMachine stateMachine)
        {
            if (moveNext == null)
            {
                // A new runner is allocated each time an async call first suspends; UniTask takes
                // its state machine runners from a pool instead.
                var runner = new StateMachineRunner<TStateMachine>();
                moveNext = runner.Run;
                runner.stateMachine = stateMachine;
            }
            return moveNext;
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        Promise promise;
        Action moveNext;

        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task => new UniTask(promise);
        public void SetResult() => promise?.SetResult();
        public void SetException(Exception exception) => (promise ??= new Promise()).SetException(exception);
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise();
            awaiter.OnCompleted(StateMachineRunner<TStateMachine>.Get(ref moveNext, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise();
            awaiter.UnsafeOnCompleted(StateMachineRunner<TStateMachine>.Get(ref moveNext, ref stateMachine));
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        Promise<T> promise;
        Action moveNext;
        T result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;
        public UniTask<T> Task => promise != null ? new UniTask<T>(promise) : new UniTask<T>(result);

        public void SetResult(T value)
        {
            if (promise != null) promise.SetResult(value);
            else result = value;
        }

        public void SetException(Exception exception) => (promise ??= new Promise<T>()).SetException(exception);
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<T>();
            awaiter.OnCompleted(StateMachineRunner<TStateMachine>.Get(ref moveNext, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<T>();
            awaiter.UnsafeOnCompleted(StateMachineRunner<TStateMachine>.Get(ref moveNext, ref stateMachine));
        }
    }

    // Exceptions other than cancellation are logged, as UniTaskVoid's unobserved exceptions are.
    public struct AsyncUniTaskVoidMethodBuilder
    {
        Action moveNext;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;
        public UniTaskVoid Task => default;
        public void SetResult() { }
        public void SetException(Exception exception) => PlayerLoop.Report(exception);
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            awaiter.OnCompleted(StateMachineRunner<TStateMachine>.Get(ref moveNext, ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            awaiter.UnsafeOnCompleted(StateMachineRunner<TStateMachine>.Get(ref moveNext, ref stateMachine));
    }
}
