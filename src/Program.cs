/*
 * Command-line entry point with two commands: "instellingen" loads the current settings,
 * overwrites Toepassing and Locatie and saves them, and "export" builds a Transformer from the
 * saved settings, the source file's text and the target path, then prints each line Validate
 * returns for that target. Any other argument count or command prints the usage text and returns
 * 1.
 */
using System;
using System.IO;

namespace Tordeto.Finance.iRekeningen.Export.FoxBoek
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "instellingen")
            {
                var settings = Settings.GetSettingsOrDefault();
                settings.Toepassing = args[1];
                settings.Locatie = args[2];
                settings.Save();
                return 0;
            }
            if (args.Length == 3 && args[0] == "export")
            {
                Transformer transformer;
                try
                {
                    // A rejected input surfaces as an ArgumentException, and only its message is
                    // printed, with exit code 1.
                    transformer = new Transformer(Settings.GetSettingsOrDefault(), File.ReadAllText(args[1]), args[2]);
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine(e.Message);
                    return 1;
                }
                transformer.Transform();
                // Validate receives the same target path, so it runs after Transform.
                foreach (var line in transformer.Validate(args[2]))
                    Console.WriteLine(line);
                // Exit code stays 0 even when validation lines report errors.
                return 0;
            }
            Console.WriteLine("Gebruik: instellingen <toepassing> <locatie> | export <bronbestand> <doelbestand>");
            return 1;
        }
    }
}
