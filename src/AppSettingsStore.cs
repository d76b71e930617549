using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace FoxBrowser.Core;

/// <summary>Serializable record of the browser's stored settings.</summary>
public sealed class AppSettings
{
    /// <summary>Action name to gesture text such as "Ctrl+Shift+F"; null when nothing was stored.</summary>
    public Dictionary<string, string>? Shortcuts { get; set; }
}

/// <summary>Persists <see cref="AppSettings"/> to settings.json in the application's base directory.</summary>
public static class AppSettingsStore
{
    private static readonly string SettingsPath = Path.Combine(AppContext.BaseDirectory, "settings.json");

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    /// <summary>
    /// Never returns null: a missing or unreadable file gives new settings, so a bad file leaves
    /// the default shortcuts in place instead of stopping the browser.
    /// </summary>
    public static AppSettings Load()
    {
        if (!File.Exists(SettingsPath)) return new AppSettings();
        try
        {
            // A file holding just "null" deserializes to null, which callers must never see.
            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsPath)) ?? new AppSettings();
        }
        catch (Exception)
        {
            return new AppSettings();
        }
    }

    /// <summary>Writes the settings, replacing the whole file.</summary>
    public static void Save(AppSettings settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        File.WriteAllText(SettingsPath, JsonSerializer.Serialize(settings, JsonOptions));
    }
}
