using System.Text.Json;
using System.Text.Json.Serialization;

namespace Models.Swagger
{
    /// <summary>
    /// An error a client reports. The server sets Time, Uid, Type and IP; whatever else the client
    /// sends is kept as it came and written with them as one line into Log/ClientError.log beside
    /// the program.
    /// </summary>
    public class ClientError
    {
        public DateTime Time { get; set; }
        public string Uid { get; set; }
        public string Type { get; set; }
        public string IP { get; set; }

        [JsonExtensionData]
        public Dictionary<string, JsonElement> Data { get; set; }

        public async Task Save()
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Log");
            Directory.CreateDirectory(folder);
            await File.AppendAllTextAsync(Path.Combine(folder, "ClientError.log"), JsonSerializer.Serialize(this) + Environment.NewLine);
        }
    }
}
