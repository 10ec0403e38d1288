using System;

namespace MisaRia.Player
{
    /// <summary>
    /// The start that stands in for the Unity player: `Player [Scene]` loads that scene (Splash by
    /// default), then runs the typed commands read from standard input, one a line, and quits at its end.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = new PlayerHost();
            host.Start(args.Length > 0 ? args[0] : "Splash");
            string line;
            while (!host.HasQuit && (line = Console.In.ReadLine()) != null)
            {
                string output = host.Execute(line);
                if (output.Length > 0)
                {
                    Console.Out.WriteLine(output);
                }
            }
            if (!host.HasQuit)
            {
                host.Execute("quit");
            }
            return 0;
        }
    }
}
