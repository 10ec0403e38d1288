/*
 * Posts the email, password and app version as form fields to the configured login URL, then turns
 * the outcome into a LoginResult. A transport failure, an empty body, or a JSON body that is
 * unparsable or null each returns early with a fixed message, and only Status and Message are set.
 * Otherwise the JSON is read into the private ApiResponse type and copied field by field. The
 * server's status string decides between Success and Denied.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Cysharp.Threading.Tasks;
using BrivaTec.Framework.Settings;

namespace BrivaTec.MisaRia.Simulator.Auth
{
    /// <summary>
    /// Simple service to communicate with the authentication PHP API from Unity.
    /// Uses UnityWebRequest for HTTP POST and Newtonsoft.Json for parsing.
    /// </summary>
    public static class AuthService
    {

        public static async UniTask<LoginResult> LoginAsync(string email, string password, string appVersion)
        {
            // Create form data
            var form = new WWWForm();
            // These keys are the names the server receives, and each value is sent as passed in.
            form.AddField("email", email);
            form.AddField("password", password);
            form.AddField("app_version", appVersion);

            // The URL is read from ConnectionSettings on every call. The using declaration
            // disposes the request when the method returns, which is after the body text has been
            // read.
            using var request = UnityWebRequest.Post(ConnectionSettings.Read().LoginUrl, form);

            try
            {
                // Exceptions thrown while awaiting are swallowed, so the outcome is judged only
                // from request.result and the body below.
                await request.SendWebRequest();
            }
            catch
            {
                // Some errors are reported here; we will also check below.
            }

            // Network / transport error
            if (request.result == UnityWebRequest.Result.ConnectionError ||
                request.result == UnityWebRequest.Result.DataProcessingError)
            {
                // Only connection and data-processing failures land here. An HTTP error status
                // (ProtocolError) falls through, so a JSON error body from the server is still
                // parsed and can yield Denied.
                return new LoginResult
                {
                    Status = LoginStatus.NetworkError,
                    Message = "Connexion au serveur impossible. Vérifiez votre connexion Internet."
                };
            }

            string json = request.downloadHandler?.text;
            // A null download handler and a whitespace-only body both count as an empty reply.
            if (string.IsNullOrWhiteSpace(json))
            {
                return new LoginResult
                {
                    Status = LoginStatus.ParseError,
                    Message = "Réponse du serveur vide."
                };
            }

            ApiResponse apiResponse;
            try
            {
                // Malformed JSON throws here and is reported as an invalid reply instead of being
                // propagated.
                apiResponse = JsonConvert.DeserializeObject<ApiResponse>(json);
            }
            catch
            {
                return new LoginResult
                {
                    Status = LoginStatus.ParseError,
                    Message = "Réponse du serveur invalide."
                };
            }

            // A body that is the JSON literal null deserializes without throwing but yields null,
            // so it is caught here.
            if (apiResponse == null)
            {
                return new LoginResult
                {
                    Status = LoginStatus.ParseError,
                    Message = "Réponse du serveur invalide."
                };
            }

            // The comparison ignores case, so "success" and "Success" both count. Any other value,
            // including a missing status, gives Denied while still passing on the server's
            // message.
            bool isSuccess = string.Equals(apiResponse.Status, "success", System.StringComparison.OrdinalIgnoreCase);

            // NewVersionAvailable needs three things: success, a non-empty latest_version, and a
            // case-insensitive mismatch with the app_version returned by the server, not with the
            // appVersion argument. For example, 1.2 against 1.3 gives true and 1.2 against 1.2
            // gives false.
            return new LoginResult
            {
                Status = isSuccess ? LoginStatus.Success : LoginStatus.Denied,
                Message = apiResponse.Message,
                UserId = apiResponse.UserId,
                FirstName = apiResponse.FirstName,
                LastName = apiResponse.LastName,
                SessionId = apiResponse.SessionId,
                AppVersion = apiResponse.AppVersion,
                LatestVersion = apiResponse.LatestVersion,
                NewVersionAvailable = isSuccess && !string.IsNullOrEmpty(apiResponse.LatestVersion)
                    && !string.Equals(apiResponse.AppVersion, apiResponse.LatestVersion, System.StringComparison.OrdinalIgnoreCase)
            };
        }

        /// <summary>
        /// DTO used only for JSON deserialization.
        /// </summary>
        private class ApiResponse
        {
            [JsonProperty("status")]
            public string Status;

            [JsonProperty("message")]
            public string Message;

            /// <summary>
            /// If the user_id or session_id key is missing, these ints stay at 0.
            /// </summary>
            [JsonProperty("user_id")]
            public int UserId;

            [JsonProperty("firstname")]
            public string FirstName;

            [JsonProperty("lastname")]
            public string LastName;

            [JsonProperty("session_id")]
            public int SessionId;

            // Additional fields that may be returned by the API for versioning.
            [JsonProperty("app_version")]
            public string AppVersion;

            [JsonProperty("latest_version")]
            public string LatestVersion;
        }
    }
}
