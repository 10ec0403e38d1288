using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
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

        private static readonly Lazy<WebApplication> Server = new Lazy<WebApplication>(() =>
        {
            var app = LmsServerProgram.Create(new[] { "--urls", "http://127.0.0.1:0" });
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        });

        public static string Url => Server.Value.Urls.First();

        /// <summary>Signs in on the page that the program opened (its sign_in URL), as the user would in the browser.</summary>
        public static void SignIn(string openedUrl, string password = Password)
        {
            var query = new Uri(openedUrl).Query.TrimStart('?').Split('&')
                .Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            using var client = new HttpClient();
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["email"] = Email,
                ["password"] = password,
                ["redirect_uri"] = query["redirect_uri"]
            });
            client.PostAsync(Url + "/sign_in", form).GetAwaiter().GetResult();
        }
    }
}
