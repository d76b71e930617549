namespace FoxBrowser.Core;

/// <summary>
/// The state of one open tab that the session keeps. Its defaults are those of
/// <see cref="TabSnapshot"/>, so a tab nobody has touched saves as a fresh snapshot.
/// </summary>
public sealed class BrowserTab
{
    public string Address { get; set; } = "https://www.google.com";
    public string Title { get; set; } = "Нова вкладка";
    public bool IsAudioOnly { get; set; }
    public bool IsDarkMode { get; set; }
    public double DarkBrightness { get; set; } = 0.72;
    public double DarkContrast { get; set; } = 1.08;
    public double DarkSaturation { get; set; } = 0.88;
    public double ScrollY { get; set; }
    public double MediaPosition { get; set; }
    public bool WasPlaying { get; set; }
}
