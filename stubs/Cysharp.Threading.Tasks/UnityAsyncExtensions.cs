// Stand-in for UniTask's Unity extensions (Cysharp UniTask): AsyncOperation.ToUniTask and GetCancellationTokenOnDestroy.
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UnityAsyncExtensions
    {
        public static UniTask ToUniTask(this AsyncOperation asyncOperation) =>
            asyncOperation.isDone ? default : PlayerLoop.Add(() => asyncOperation.isDone, default);

        public static CancellationToken GetCancellationTokenOnDestroy(this MonoBehaviour monoBehaviour) =>
            monoBehaviour.destroyCancellationToken;
    }
}
