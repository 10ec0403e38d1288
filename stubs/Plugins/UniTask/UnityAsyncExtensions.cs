// Stand-in for UniTask's await of Unity's async operations: awaiting a UnityWebRequest's operation
// gives the request once the frame loop has it done, or throws UnityWebRequestException on an error.
using System;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public static class UnityAsyncExtensions
    {
        public static UniTask<UnityWebRequest>.Awaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation)
        {
            var source = new TaskCompletionSource<UnityWebRequest>();
            asyncOperation.completed += _ =>
            {
                var request = asyncOperation.webRequest;
                if (request.result == UnityWebRequest.Result.Success)
                {
                    source.SetResult(request);
                }
                else
                {
                    source.SetException(new UnityWebRequestException(request));
                }
            };
            return new UniTask<UnityWebRequest>(source.Task).GetAwaiter();
        }
    }

    public class UnityWebRequestException : Exception
    {
        public UnityWebRequestException(UnityWebRequest unityWebRequest)
            : base(unityWebRequest.error)
        {
            UnityWebRequest = unityWebRequest;
        }

        public UnityWebRequest UnityWebRequest { get; }
    }
}
