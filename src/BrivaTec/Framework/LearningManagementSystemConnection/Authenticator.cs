using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using BrivaTec.Framework.Settings;
using UnityEngine;

namespace BrivaTec.Framework.LearningManagementSystemConnection
{
    /// <summary>
    /// Signs the user in to the LMS through the browser: the LMS sign-in page is opened with a
    /// redirection to a loopback port, which receives the token once the user has signed in.
    /// </summary>
    public static class Authenticator
    {
        private const string SignedInPage = "<html><body><p>Connexion réussie. Vous pouvez fermer cette page et revenir à MisaRia.</p></body></html>";

        /// <summary>
        /// Returns the LMS token of the signed-in user, or null when the sign-in is not completed in time.
        /// </summary>
        public static async UniTask<string> Authenticate()
        {
            ConnectionSettings settings = ConnectionSettings.Read();
            // Port 0 lets the system choose a free loopback port, which is released at once so
            // HttpListener can bind it.
            string redirectUri = $"http://127.0.0.1:{FreePort()}/";

            // Disposed on every return, timeout included, so the port is freed.
            using var listener = new HttpListener();
            listener.Prefixes.Add(redirectUri);
            listener.Start();

            // The redirect URI is escaped so its colon and slashes stay inside the query value.
            Application.OpenURL($"{settings.LmsUrl}/sign_in?redirect_uri={Uri.EscapeDataString(redirectUri)}");

            // Only the first request to the port is answered; waiting past SignInTimeoutSeconds
            // returns null.
            Task<HttpListenerContext> redirection = listener.GetContextAsync();
            if (await Task.WhenAny(redirection, Task.Delay(TimeSpan.FromSeconds(settings.SignInTimeoutSeconds))) != redirection)
            {
                return null;
            }

            HttpListenerContext context = redirection.Result;
            // Null when the redirection carries no "token" parameter.
            string token = context.Request.QueryString["token"];

            // The page is sent as UTF-8 and the header names that charset, which the accented text
            // needs.
            byte[] page = Encoding.UTF8.GetBytes(SignedInPage);
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.OutputStream.Write(page, 0, page.Length);
            context.Response.Close();

            return token;
        }

        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }
}
