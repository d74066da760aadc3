using System.Text.Json;

namespace ReceivedKeyProcessorApp.Helpers;

/// <summary>
/// Remembers the folders the user last chose, in a JSON file under local application data.
/// </summary>
public static class ConfigurationHelper
{
    /// <summary>
    /// Nothing is cached. Every Get and Set reads this file again, so a change made elsewhere shows
    /// on the next call.
    /// </summary>
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ReceivedKeyProcessorApp", "folders.json");

    public static string? GetLastBrowseDirectory() => Get("LastBrowseDirectory");
    public static void SetLastBrowseDirectory(string? path) => Set("LastBrowseDirectory", path);

    public static string? GetSaveDirectory() => Get("SaveDirectory");
    public static void SetSaveDirectory(string? path) => Set("SaveDirectory", path);

    public static string? GetMissionPlanOutputDirectory() => Get("MissionPlanOutputDirectory");
    public static void SetMissionPlanOutputDirectory(string? path) => Set("MissionPlanOutputDirectory", path);

    private static string? Get(string name) => Load().GetValueOrDefault(name);

    private static void Set(string name, string? value)
    {
        var values = Load();
        // A null value removes the setting, so Get returns null for it afterwards.
        if (value == null) values.Remove(name); else values[name] = value;
        // The folder is created on first save, and the whole file is rewritten each time.
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
    }

    private static Dictionary<string, string> Load()
    {
        try
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new()
                : new();
        }
        catch (JsonException)
        {
            // A corrupt file reads as empty, and the next Set replaces it. Only JSON errors are
            // caught, so I/O errors reach the caller.
            return new();
        }
    }
}
