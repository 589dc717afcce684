using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace Models.Settings
{
    /// <summary>
    /// The settings the server sets up itself, read from and written to the appsettings.json
    /// beside the program. Saving keeps every other key of the file.
    /// </summary>
    public class Settings
    {
        private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");

        private static readonly JsonSerializerOptions Options = new() { WriteIndented = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

        public string LicenseKey { get; set; }
        public string TicketsystemDBTypes { get; set; }
        public string ManagerDBTypes { get; set; }
        public string TicketsystemDesktopPath { get; set; }
        public ConnectionStrings ConnectionStrings { get; set; }
        public ServerFinding ServerFinding { get; set; }
        [ConfigurationKeyName("Konfiguration"), JsonPropertyName("Konfiguration")]
        public WebConfig Webconfig { get; set; }
        public JwtConfig JwtConfig { get; set; }

        public void loadSettings()
        {
            new ConfigurationBuilder().AddJsonFile(FilePath).Build().Bind(this);
        }

        public async Task saveSettings()
        {
            var file = JsonNode.Parse(await File.ReadAllTextAsync(FilePath)).AsObject();
            Merge(file, JsonSerializer.SerializeToNode(this, Options).AsObject());
            await File.WriteAllTextAsync(FilePath, file.ToJsonString(Options));
        }

        private static void Merge(JsonObject target, JsonObject values)
        {
            foreach (var (key, value) in values)
            {
                if (value is JsonObject section && target[key] is JsonObject existing)
                    Merge(existing, section);
                else
                    target[key] = value?.DeepClone();
            }
        }
    }
}
