/*
 * Builds a throwaway working folder under the temp path and makes it the process's current
 * directory. It then sends Console output into Logs, resets the static session and the quit
 * handlers, and starts a PlayerHost on the named scene. Run passes each text command to the host
 * and returns its reply. Dispose restores the console and the directory before deleting the
 * folder. Current directory, Console.Out and CurrentSession are shared by the whole process, so
 * the assembly attribute turns off parallel tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BrivaTec.MisaRia.Simulator.Session;
using MisaRia.Player;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MisaRia.Tests
{
    /// <summary>
    /// Runs a scene through the Player, as a user would, in a copy of the repository's run-time
    /// folders (Data, MisaRia_Data, Splash.jpg) so that what a test writes stays out of the repository.
    /// The settings point at the test LMS; the Simulator's session and the quit handlers start empty; what the program prints is kept in Logs.
    /// </summary>
    public sealed class TestPlayer : IDisposable
    {
        /// <summary>
        /// Found once per test run by walking up from the test binaries.
        /// </summary>
        private static readonly string RepositoryRoot = FindRoot();
        /// <summary>
        /// Field initialisers run before the constructor body switches into Folder, so this holds
        /// the directory Dispose must return to.
        /// </summary>
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();
        private readonly PlayerHost _host = new PlayerHost();

        /// <summary>
        /// Kept for the same reason: Dispose puts the console back after the capture is installed.
        /// </summary>
        private readonly TextWriter _previousOut = Console.Out;

        public TestPlayer(string scene, bool withRunFiles = true, int signInTimeoutSeconds = 10)
        {
            // The GUID in N format gives each player its own folder, so no two tests share files.
            Folder = Path.Combine(Path.GetTempPath(), "misaria-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            if (withRunFiles)
            {
                // Copy takes files and directories alike, and skips a name that is neither, so an
                // absent Splash.jpg is simply not copied.
                foreach (var name in new[] { "Data", "MisaRia_Data", "Splash.jpg" })
                {
                    Copy(Path.Combine(RepositoryRoot, name), Path.Combine(Folder, name));
                }
            }
            // This must come before Settings.json is written, because that path is relative to the
            // current directory.
            Directory.SetCurrentDirectory(Folder);
            if (withRunFiles)
            {
                // Overwrites the copied settings so the program talks to the server from TestLms.
                // Reading TestLms.Url here starts that server on the first player that has run
                // files. The doubled braces become literal JSON braces; a timeout of 10 gives
                // "SignInTimeoutSeconds": 10.
                File.WriteAllText(Path.Combine("MisaRia_Data", "StreamingAssets", "Settings.json"),
                    $"{{ \"LmsUrl\": \"{TestLms.Url}\", \"LoginUrl\": \"{TestLms.Url}/api/v2-login.php\", \"SignInTimeoutSeconds\": {signInTimeoutSeconds} }}");
            }
            // From here on, each WriteLine(string) on the console is added to Logs.
            Console.SetOut(new LineCapture(Logs));
            // CurrentSession is static, so a previous test's token, user, scenario or save would
            // otherwise carry into this one.
            CurrentSession.Token = null;
            CurrentSession.UserInformation = null;
            CurrentSession.Scenario = null;
            CurrentSession.Save = null;
            // Clears Application's private static wantsToQuit field by reflection, dropping quit
            // handlers that earlier players registered. This relies on a field of that name
            // existing.
            typeof(UnityEngine.Application).GetField("wantsToQuit", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // Started last, once the folder, settings, log capture and session are all ready.
            _host.Start(scene);
        }

        public string Folder { get; }

        public List<string> Logs { get; } = new List<string>();

        /// <summary>
        /// Returns the host's reply, for example a scene name or "wait: missing or wrong argument".
        /// </summary>
        public string Run(string command) => _host.Execute(command);

        /// <summary>The last page that the program opened in the browser.</summary>
        public string OpenedUrl => Logs.FindLast(l => l.StartsWith("[OpenURL] "))?.Substring("[OpenURL] ".Length);

        /// <summary>
        /// The process must leave Folder before it can be deleted recursively, which is why the
        /// directory is restored before the delete.
        /// </summary>
        public void Dispose()
        {
            Console.SetOut(_previousOut);
            Directory.SetCurrentDirectory(_previousDirectory);
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Only WriteLine(string) is overridden. The lock keeps the shared list consistent if
        /// several threads write.
        /// </summary>
        private sealed class LineCapture : TextWriter
        {
            private readonly List<string> _lines;

            public LineCapture(List<string> lines)
            {
                _lines = lines;
            }

            public override System.Text.Encoding Encoding => System.Text.Encoding.UTF8;

            public override void WriteLine(string value)
            {
                lock (_lines)
                {
                    // A value with newlines becomes several entries. For example, "a\nb" adds "a"
                    // and "b", so StartsWith checks see each line on its own.
                    _lines.AddRange(value.Split('\n'));
                }
            }
        }

        /// <summary>
        /// A file is copied as is. A directory is recreated and each entry is copied under the same
        /// name, recursing into subfolders.
        /// </summary>
        private static void Copy(string source, string target)
        {
            if (File.Exists(source))
            {
                File.Copy(source, target);
            }
            else if (Directory.Exists(source))
            {
                Directory.CreateDirectory(target);
                foreach (var entry in Directory.EnumerateFileSystemEntries(source))
                {
                    Copy(entry, Path.Combine(target, Path.GetFileName(entry)));
                }
            }
        }

        private static string FindRoot()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            // Stops at the first ancestor holding MisaRia.sln, so the tests must run somewhere
            // below the solution folder.
            while (!File.Exists(Path.Combine(directory.FullName, "MisaRia.sln")))
            {
                directory = directory.Parent;
            }
            return directory.FullName;
        }
    }
}
