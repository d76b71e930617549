/*
 * Checks that AppSettingsStore writes shortcut maps to settings.json and reads them back
 * unchanged. It also checks that Load still returns a settings object, with null Shortcuts, when
 * the file is absent, malformed or holds JSON null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace FoxBrowser.Core.Tests;

/// <summary>Runs AppSettingsStore against the fixed settings.json in the test's output folder.</summary>
public sealed class AppSettingsStoreTests
{
    private static readonly string SettingsPath = Path.Combine(AppContext.BaseDirectory, "settings.json");

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with no settings file;
    /// File.Delete does nothing when the file is already gone.
    /// </summary>
    public AppSettingsStoreTests() => File.Delete(SettingsPath);

    [Fact]
    public void Save_ThenLoad_ReadsBackTheShortcuts()
    {
        var shortcuts = new Dictionary<string, string> { ["CloseTab"] = "Ctrl+Q", ["ToggleTopPanel"] = "Ctrl+Shift+F" };

        AppSettingsStore.Save(new AppSettings { Shortcuts = shortcuts });

        Assert.Equal(shortcuts, AppSettingsStore.Load().Shortcuts);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{ not json")]
    [InlineData("null")]
    public void Load_GivesSettingsWithNoShortcutsForAMissingOrUnreadableFile(string? content)
    {
        // The null case relies on the constructor having removed the file.
        if (content is not null) File.WriteAllText(SettingsPath, content);

        var settings = AppSettingsStore.Load();

        Assert.NotNull(settings);
        Assert.Null(settings.Shortcuts);
    }
}
