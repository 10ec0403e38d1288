using System;

namespace MisaRia.Example
{
    /// <summary>
    /// One short example for each part of the BrivaTec framework that no program uses:
    /// `Example scenario`, `Example interaction` or `Example core`.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "scenario":
                    ScenarioExample.Run();
                    return 0;
                case "interaction":
                    InteractionExample.Run();
                    return 0;
                case "core":
                    CoreExample.Run();
                    return 0;
                default:
                    Console.WriteLine("Parties : scenario, interaction, core");
                    return 1;
            }
        }
    }
}
