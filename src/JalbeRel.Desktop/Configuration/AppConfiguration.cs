/*
 * Builds the desktop settings from appsettings.json in the application directory. If the file is
 * missing, unreadable or malformed, or deserializes to null, it falls back to default API and VPN
 * options.
 */
using JalbeRel.Infrastructure.Configuration;
using JalbeRel.Vpn.Runtime;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalbeRel.Desktop.Configuration;

public sealed class AppConfiguration
{
    public ApiOptions Api { get; init; } = new();

    public AmneziaWgRuntimeOptions Vpn { get; init; } = new();

    public static AppConfiguration Load()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        if (!File.Exists(path))
        {
            return new AppConfiguration();
        }

        try
        {
            var json = File.ReadAllText(path);
            // Web defaults plus case-insensitive matching let either camelCase or PascalCase keys
            // bind.
            var options = new JsonSerializerOptions(JsonSerializerDefaults.Web)
            {
                PropertyNameCaseInsensitive = true
            };

            // Lets enum-typed options be written by name in the JSON.
            options.Converters.Add(new JsonStringEnumConverter());
            return JsonSerializer.Deserialize<AppConfiguration>(json, options) ?? new AppConfiguration();
        }
        catch
        {
            return new AppConfiguration();
        }
    }
}
