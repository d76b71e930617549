using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace FoxBrowser.Core;

/// <summary>Serializable record of a single tab.</summary>
public sealed class TabSnapshot
{
    public string Address { get; init; } = "https://www.google.com";
    public string Title { get; init; } = "Нова вкладка";
    public bool IsAudioOnly { get; init; }
    public bool IsDarkMode { get; init; }
    public double DarkBrightness { get; init; } = 0.72;
    public double DarkContrast { get; init; } = 1.08;
    public double DarkSaturation { get; init; } = 0.88;
    public double ScrollY { get; init; }
    public double MediaPosition { get; init; }
    public bool WasPlaying { get; init; }
}

/// <summary>Serializable record of the full browser session.</summary>
public sealed class Session
{
    public int ActiveTabIndex { get; init; }
    public List<TabSnapshot> Tabs { get; init; } = new();
}

/// <summary>
/// Persists the tab list to session.json in the application's base directory.
/// Saves are serialized through a lock so a fast succession of navigations
/// cannot race two writers onto the same temp file.
/// </summary>
public static class SessionStore
{
    private static readonly string SessionPath = Path.Combine(AppContext.BaseDirectory, "session.json");
    private static readonly SemaphoreSlim SaveGate = new(1, 1);

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Never,
    };

    /// <summary>Snapshot every tab and write the session to disk atomically.</summary>
    public static async Task SaveAsync(IEnumerable<BrowserTab> tabs, int activeIndex)
    {
        // The wait comes before the try, so the finally only releases a slot that was actually
        // taken.
        await SaveGate.WaitAsync().ConfigureAwait(false);
        try
        {
            // ToList reads each tab's state once, inside the gate.
            var snapshots = tabs.Select(t => new TabSnapshot
            {
                Address = t.Address,
                Title = t.Title,
                IsAudioOnly = t.IsAudioOnly,
                IsDarkMode = t.IsDarkMode,
                DarkBrightness = t.DarkBrightness,
                DarkContrast = t.DarkContrast,
                DarkSaturation = t.DarkSaturation,
                ScrollY = t.ScrollY,
                MediaPosition = t.MediaPosition,
                WasPlaying = t.WasPlaying,
            }).ToList();

            // An empty tab list keeps the previous file as it is, so a session with zero tabs is
            // never written. This return also keeps the clamp below from getting a maximum of -1,
            // which Math.Clamp rejects.
            if (snapshots.Count == 0) return;

            var session = new Session
            {
                Tabs = snapshots,
                ActiveTabIndex = Math.Clamp(activeIndex, 0, snapshots.Count - 1),
            };

            Directory.CreateDirectory(Path.GetDirectoryName(SessionPath)!);
            var json = JsonSerializer.Serialize(session, JsonOptions);

            // Write to a sibling temp file, then atomically swap it in, so a
            // crash or concurrent read can never observe a half-written file.
            var tempPath = SessionPath + ".tmp";
            await File.WriteAllTextAsync(tempPath, json).ConfigureAwait(false);
            // Without overwrite, Move throws once session.json already exists.
            File.Move(tempPath, SessionPath, overwrite: true);
        }
        finally
        {
            // Releasing here covers the early return and any failed write; otherwise every later
            // save would wait forever.
            SaveGate.Release();
        }
    }

    /// <summary>Returns null when no session file exists or deserialization fails.</summary>
    public static async Task<Session?> LoadAsync()
    {
        if (!File.Exists(SessionPath)) return null;
        try
        {
            var json = await File.ReadAllTextAsync(SessionPath).ConfigureAwait(false);
            return JsonSerializer.Deserialize<Session>(json);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
