using Cysharp.Threading.Tasks;
using BrivaTec.Framework.Settings;
using UnityEngine;
using UnityEngine.Networking;

namespace BrivaTec.Framework.LearningManagementSystemConnection
{
    /// <summary>
    /// Sends the LMS REST API requests: paths are relative to the LMS URL of the settings, the token
    /// goes as a bearer, form lines go as a multipart body.
    /// </summary>
    public static class Requester
    {
        private const string FileContentType = "application/octet-stream";

        /// <summary>
        /// Sends a request to the LMS and returns the body of its response.
        /// </summary>
        public static async UniTask<string> SendRequest(RequestMethod method, string path, string token, params RequestFormLine[] formLines)
        {
            using UnityWebRequest request = CreateRequest(method, ConnectionSettings.Read().LmsUrl + path, formLines);
            await Send(request, token);
            // The body is read before the using disposes the request on return.
            return request.downloadHandler.text;
        }

        /// <summary>
        /// Downloads an attachment of the LMS as text.
        /// </summary>
        public static async UniTask<string> SendTextDownloadRequest(string url, string token)
        {
            using UnityWebRequest request = UnityWebRequest.Get(url);
            // The url is used as given, not joined to the LMS URL; the token is still sent as a
            // bearer.
            await Send(request, token);
            return request.downloadHandler.text;
        }

        /// <summary>
        /// Downloads an attachment of the LMS as bytes.
        /// </summary>
        public static async UniTask<byte[]> SendByteDownloadRequest(string url, string token)
        {
            using UnityWebRequest request = UnityWebRequest.Get(url);
            await Send(request, token);
            return request.downloadHandler.data;
        }

        private static UnityWebRequest CreateRequest(RequestMethod method, string url, RequestFormLine[] formLines)
        {
            // A GET request sends no body, so form lines are ignored.
            if (method == RequestMethod.GET)
            {
                return UnityWebRequest.Get(url);
            }

            var form = new WWWForm();
            foreach (RequestFormLine line in formLines)
            {
                if (line.IsFile)
                {
                    form.AddBinaryData(line.Name, line.Content, line.FileName, FileContentType);
                }
                else
                {
                    form.AddField(line.Name, line.Value);
                }
            }

            // Post builds the multipart body; the method is then replaced by the enum name, so
            // PATCH carries the same body.
            UnityWebRequest request = UnityWebRequest.Post(url, form);
            request.method = method.ToString();
            return request;
        }

        private static async UniTask Send(UnityWebRequest request, string token)
        {
            // A null token sends just "Bearer ".
            request.SetRequestHeader("Authorization", "Bearer " + token);
            await request.SendWebRequest();
        }
    }
}
