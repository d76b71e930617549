/*
 * Checks SessionStore's round trip of tab lists through session.json: every BrowserTab field and
 * the tab order survive, the active index is clamped into range, an empty or failing save leaves
 * the old file untouched, and loading a missing or malformed file gives null. Each test starts
 * with the file deleted by the constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace FoxBrowser.Core.Tests;

/// <summary>Runs SessionStore against the fixed session.json in the test's output folder.</summary>
public sealed class SessionStoreTests
{
    private static readonly string SessionPath = Path.Combine(AppContext.BaseDirectory, "session.json");

    public SessionStoreTests() => File.Delete(SessionPath);

    [Fact]
    public async Task SaveAsync_ThenLoadAsync_RestoresEveryTabInOrderWithTheActiveIndex()
    {
        var first = new BrowserTab
        {
            Address = "https://a.example/",
            Title = "A",
            IsAudioOnly = true,
            IsDarkMode = true,
            DarkBrightness = 0.5,
            DarkContrast = 1.5,
            DarkSaturation = 0.25,
            ScrollY = 420,
            MediaPosition = 61.5,
            WasPlaying = true,
        };
        var second = new BrowserTab { Address = "https://b.example/", Title = "B" };

        await SessionStore.SaveAsync(new[] { first, second }, activeIndex: 1);
        var session = await SessionStore.LoadAsync();

        Assert.NotNull(session);
        Assert.Equal(1, session.ActiveTabIndex);
        Assert.Equal(2, session.Tabs.Count);
        var a = session.Tabs[0];
        Assert.Equal(
            ("https://a.example/", "A", true, true, 0.5, 1.5, 0.25, 420.0, 61.5, true),
            (a.Address, a.Title, a.IsAudioOnly, a.IsDarkMode, a.DarkBrightness, a.DarkContrast, a.DarkSaturation, a.ScrollY, a.MediaPosition, a.WasPlaying));
        var b = session.Tabs[1];
        // The second tab sets only Address and Title, so this checks the values its other fields
        // take after a round trip.
        Assert.Equal(
            ("https://b.example/", "B", false, false, 0.72, 1.08, 0.88, 0.0, 0.0, false),
            (b.Address, b.Title, b.IsAudioOnly, b.IsDarkMode, b.DarkBrightness, b.DarkContrast, b.DarkSaturation, b.ScrollY, b.MediaPosition, b.WasPlaying));
    }

    /// <summary>
    /// With two tabs, -3 clamps up to index 0 and 7 clamps down to 1, the last tab.
    /// </summary>
    [Theory]
    [InlineData(-3, 0)]
    [InlineData(7, 1)]
    public async Task SaveAsync_ClampsAnOutOfRangeActiveIndexIntoTheList(int activeIndex, int expected)
    {
        await SessionStore.SaveAsync(new[] { new BrowserTab(), new BrowserTab() }, activeIndex);

        Assert.Equal(expected, (await SessionStore.LoadAsync())!.ActiveTabIndex);
    }

    [Fact]
    public async Task SaveAsync_WithNoTabsOrAFailedRead_LeavesThePreviousSessionAsItWas()
    {
        await SessionStore.SaveAsync(new[] { new BrowserTab { Address = "https://kept.example/" } }, 0);
        var before = File.ReadAllText(SessionPath);

        // An empty list must not overwrite the saved session.
        await SessionStore.SaveAsync(Array.Empty<BrowserTab>(), 0);
        // A tab whose state can't be read fails the save, and the caller must hear of it.
        var unreadable = new[] { 1 }.Select<int, BrowserTab>(_ => throw new InvalidOperationException());
        // Select is lazy, so the exception is raised only when SaveAsync enumerates the tabs,
        // after the call has started.
        await Assert.ThrowsAsync<InvalidOperationException>(() => SessionStore.SaveAsync(unreadable, 0));

        // The file text must match exactly what the first save wrote.
        Assert.Equal(before, File.ReadAllText(SessionPath));
    }

    [Fact]
    public async Task LoadAsync_GivesNullForAMissingOrUnreadableFile()
    {
        Assert.Null(await SessionStore.LoadAsync());

        // Malformed JSON is treated like a missing file rather than thrown.
        File.WriteAllText(SessionPath, "{ not json");
        Assert.Null(await SessionStore.LoadAsync());
    }
}
