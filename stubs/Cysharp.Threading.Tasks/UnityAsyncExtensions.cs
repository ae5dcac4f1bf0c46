// Stand-in for UniTask's Unity extensions (Cysharp UniTask): AsyncOperation awaiting and GetCancellationTokenOnDestroy.
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UnityAsyncExtensions
    {
        public static UniTask ToUniTask(this AsyncOperation asyncOperation) =>
            asyncOperation.isDone ? default : PlayerLoop.Add(() => asyncOperation.isDone, default);

        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation) => asyncOperation.ToUniTask().GetAwaiter();

        public static CancellationToken GetCancellationTokenOnDestroy(this MonoBehaviour monoBehaviour) =>
            monoBehaviour.destroyCancellationToken;
    }
}
