using System;
using System.Collections.Generic;
using System.IO;
using MisaRia.Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MisaRia.Tests
{
    /// <summary>
    /// Runs a scene through the Player, as a user would, in a copy of the repository's run-time
    /// folders (Data, MisaRia_Data, Splash.jpg) so that what a test writes stays out of the repository.
    /// </summary>
    public sealed class TestPlayer : IDisposable
    {
        private static readonly string RepositoryRoot = FindRoot();
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();
        private readonly PlayerHost _host = new PlayerHost();

        public TestPlayer(string scene, bool withRunFiles = true)
        {
            Folder = Path.Combine(Path.GetTempPath(), "misaria-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            if (withRunFiles)
            {
                foreach (var name in new[] { "Data", "MisaRia_Data", "Splash.jpg" })
                {
                    Copy(Path.Combine(RepositoryRoot, name), Path.Combine(Folder, name));
                }
            }
            Directory.SetCurrentDirectory(Folder);
            Application.logMessageReceived += OnLog;
            _host.Start(scene);
        }

        public string Folder { get; }

        public List<string> Logs { get; } = new List<string>();

        public string Run(string command) => _host.Execute(command);

        private void OnLog(string text, string stackTrace, LogType type) => Logs.Add($"[{type}] {text}");

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            Directory.SetCurrentDirectory(_previousDirectory);
            Directory.Delete(Folder, true);
        }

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
            while (!File.Exists(Path.Combine(directory.FullName, "MisaRia.sln")))
            {
                directory = directory.Parent;
            }
            return directory.FullName;
        }
    }
}
