/*
 * Loads and saves two string settings as JSON in a Settings.json file in the application's base
 * directory.
 */
using System;
using System.IO;
using System.Text.Json;

namespace Tordeto.Finance.iRekeningen.Export.FoxBoek
{
    public class Settings
    {
        public string Toepassing { get; set; }
        public string Locatie { get; set; }

        private static string fileName => Path.Combine(AppContext.BaseDirectory, "Settings.json");

        public static Settings GetSettingsOrDefault()
        {
            try
            {
                return JsonSerializer.Deserialize<Settings>(File.ReadAllText(fileName));
            }
            catch
            {
                return new Settings();
            }
        }

        public void Save()
        {
            File.WriteAllText(fileName, JsonSerializer.Serialize(this));
        }
    }
}
