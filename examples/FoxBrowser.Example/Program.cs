using FoxBrowser.Core;

// Each argument is an address to open as a tab; with none, the session saved before is shown.
var tabs = args.Select(address => new BrowserTab { Address = address }).ToList();
// SaveAsync keeps the previous file when given no tabs, so a run without arguments saves nothing.
await SessionStore.SaveAsync(tabs, tabs.Count - 1);

var session = await SessionStore.LoadAsync();
if (session is null)
{
    Console.WriteLine("No session saved.");
}
else
{
    for (var i = 0; i < session.Tabs.Count; i++)
    {
        Console.WriteLine($"{i}: {session.Tabs[i].Address} ({session.Tabs[i].Title})");
    }
    Console.WriteLine($"Active tab: {session.ActiveTabIndex}");
}

// The shortcuts are WPF gestures, which only the Windows desktop runtime can load; they are listed
// in a method of their own, so that Linux never compiles code that names them.
if (OperatingSystem.IsWindows())
{
    ListShortcuts();
}

static void ListShortcuts()
{
    foreach (var pair in ShortcutManager.Instance.Shortcuts)
    {
        Console.WriteLine($"{ShortcutManager.GetActionLabel(pair.Key)}: {ShortcutManager.Format(pair.Value)}");
    }
}
