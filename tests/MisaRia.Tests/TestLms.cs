using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using MisaRia.LmsServer;

namespace MisaRia.Tests
{
    /// <summary>
    /// The LMS stand-in, started once for the test run on a free loopback port, and the browser
    /// side of a sign-in: the seeded user's form posted to the page the program opened.
    /// </summary>
    public static class TestLms
    {
        public const string Email = "camille.martin@example.org";
        public const string Password = "foret2024";

        /// <summary>
        /// Lazy, so the server starts once, on the first read of Url, and is shared by every test.
        /// Port 0 lets the system choose a free port, and the real one is read back from Urls.
        /// </summary>
        private static readonly Lazy<WebApplication> Server = new Lazy<WebApplication>(() =>
        {
            var app = LmsServerProgram.Create(new[] { "--urls", "http://127.0.0.1:0" });
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        });

        public static string Url => Server.Value.Urls.First();

        /// <summary>
        /// Signs in on the page that the program opened (its sign_in URL), as the user would in the
        /// browser, while the program runs frames until the browser has its answer.
        /// </summary>
        public static void SignIn(TestPlayer player, string password = Password)
        {
            // Each query pair is split at its first '=' only, so a value that holds '=' stays
            // whole. Values are unescaped before they are posted back.
            var query = new Uri(player.OpenedUrl).Query.TrimStart('?').Split('&')
                .Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            using var client = new HttpClient();
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["email"] = Email,
                ["password"] = password,
                ["redirect_uri"] = query["redirect_uri"]
            });
            // The post is not awaited, so the program can keep running frames while it waits; the
            // sign-in only completes if the program is stepped.
            var answer = client.PostAsync(Url + "/sign_in", form);
            // Steps the program 0.1 s at a time for up to 20 s of real time, then stops stepping.
            for (var clock = Stopwatch.StartNew(); !answer.IsCompleted && clock.Elapsed.TotalSeconds < 20;)
            {
                player.Run("wait 0.1");
                Thread.Sleep(10);
            }
            // Rethrows a failed request. If the 20 s ran out first, this blocks until the request
            // ends.
            answer.GetAwaiter().GetResult();
        }
    }
}
