/*
 * Holds one shared set of keyboard shortcuts, mapping action names to key gestures, starting from
 * built-in defaults and overlaying gestures read from saved settings. Callers look up an action's
 * gesture or find which action a pressed key and modifier set triggers. TrySet refuses a gesture
 * already bound to another action; otherwise it stores the gesture, writes every binding back as
 * text and raises Changed. Bindings are saved in the text form Format writes, such as
 * "Ctrl+Shift+F", and read back by TryParse, which ends in the same checks as TryCreateGesture.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace FoxBrowser.Core;

public sealed class ShortcutManager
{
    public const string CloseTab = nameof(CloseTab);
    public const string NewTab = nameof(NewTab);
    public const string ToggleTopPanel = nameof(ToggleTopPanel);

    /// <summary>
    /// Lazy defers construction, and with it the first settings read, until Instance is first used.
    /// </summary>
    private static readonly System.Lazy<ShortcutManager> LazyInstance = new System.Lazy<ShortcutManager>(() => new ShortcutManager());

    /// <summary>
    /// These keys also define which actions Load accepts: saved entries under any other name are
    /// skipped.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, KeyGesture> Defaults = new Dictionary<string, KeyGesture>
    {
        [CloseTab] = new KeyGesture(Key.W, ModifierKeys.Control),
        [NewTab] = new KeyGesture(Key.N, ModifierKeys.Control),
        [ToggleTopPanel] = new KeyGesture(Key.F, ModifierKeys.Control | ModifierKeys.Shift)
    };

    private readonly Dictionary<string, KeyGesture> _shortcuts = new Dictionary<string, KeyGesture>();

    private ShortcutManager()
    {
        // Defaults go in first so an action absent or unreadable in settings keeps its default,
        // and save is off so construction does not write settings.
        ResetToDefaults(save: false);
        Load(AppSettingsStore.Load());
    }

    public static ShortcutManager Instance => LazyInstance.Value;

    public IReadOnlyDictionary<string, KeyGesture> Shortcuts => _shortcuts;

    public event System.EventHandler? Changed;

    /// <summary>
    /// The dictionary indexer throws for a name that has no entry.
    /// </summary>
    public KeyGesture Get(string action) => _shortcuts[action];

    public string? FindAction(Key key, ModifierKeys modifiers)
    {
        // Modifiers must match exactly, so Ctrl+Shift+W does not find the action bound to Ctrl+W;
        // the first match in enumeration order wins.
        foreach (var pair in _shortcuts)
        {
            if (pair.Value.Key == key && pair.Value.Modifiers == modifiers)
            {
                return pair.Key;
            }
        }
        return null;
    }

    public bool TrySet(string action, KeyGesture gesture, out string? conflictAction)
    {
        conflictAction = null;
        foreach (var pair in _shortcuts)
        {
            // An action's own entry is skipped, so setting it to its current gesture succeeds and
            // still saves.
            if (pair.Key != action && GesturesEqual(pair.Value, gesture))
            {
                conflictAction = pair.Key;
                return false;
            }
        }

        _shortcuts[action] = gesture;
        Save();
        Changed?.Invoke(this, System.EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Saves the defaults over the stored bindings.
    /// </summary>
    public void ResetToDefaults() => ResetToDefaults(save: true);

    public static string GetActionLabel(string action)
    {
        return action switch
        {
            CloseTab => "Закрити вкладку",
            NewTab => "Нова вкладка",
            ToggleTopPanel => "Показати/сховати верхню панель",
            _ => action
        };
    }

    public static string Format(KeyGesture gesture)
    {
        var parts = new List<string>();
        // Modifiers are written in the fixed order Ctrl, Shift, Alt, Win, then the key name, which
        // TryParse reads back; Control|Shift with Key.F gives "Ctrl+Shift+F".
        if (gesture.Modifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
        if (gesture.Modifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
        if (gesture.Modifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
        if (gesture.Modifiers.HasFlag(ModifierKeys.Windows)) parts.Add("Win");
        parts.Add(gesture.Key.ToString());
        return string.Join("+", parts);
    }

    public static bool TryCreateGesture(Key key, ModifierKeys modifiers, out KeyGesture? gesture)
    {
        gesture = null;
        // A modifier pressed alone arrives as its own key, so it cannot serve as the gesture's
        // key.
        if (key is Key.LWin or Key.RWin or Key.LeftShift or Key.RightShift or Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt)
        {
            return false;
        }
        // Every gesture needs a real key and at least one modifier.
        if (key == Key.None || modifiers == ModifierKeys.None)
        {
            return false;
        }

        try
        {
            gesture = new KeyGesture(key, modifiers);
        }
        catch (System.NotSupportedException)
        {
            // KeyGesture throws for a combination it does not accept, such as Shift with a letter.
            return false;
        }
        return true;
    }

    private void Load(AppSettings settings)
    {
        // With nothing saved, the defaults stand.
        if (settings.Shortcuts is null)
        {
            return;
        }
        foreach (var item in settings.Shortcuts)
        {
            if (!Defaults.ContainsKey(item.Key))
            {
                continue;
            }
            if (TryParse(item.Value, out var gesture))
            {
                _shortcuts[item.Key] = gesture!;
            }
        }
    }

    private void Save()
    {
        // Reloading first keeps other settings as stored; only the Shortcuts map is rebuilt from
        // the current bindings.
        var settings = AppSettingsStore.Load();
        settings.Shortcuts = new Dictionary<string, string>();
        foreach (var pair in _shortcuts)
        {
            settings.Shortcuts[pair.Key] = Format(pair.Value);
        }
        AppSettingsStore.Save(settings);
    }

    private void ResetToDefaults(bool save)
    {
        // Clearing first also drops actions added through TrySet that have no default.
        _shortcuts.Clear();
        foreach (var pair in Defaults)
        {
            _shortcuts[pair.Key] = pair.Value;
        }
        if (save)
        {
            Save();
        }
    }

    private static bool GesturesEqual(KeyGesture left, KeyGesture right)
    {
        return left.Key == right.Key && left.Modifiers == right.Modifiers;
    }

    private static bool TryParse(string value, out KeyGesture? gesture)
    {
        gesture = null;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }
        // "Ctrl + Shift + F" splits into "Ctrl", "Shift", "F"; the last part is the key and the
        // rest are modifiers, so fewer than two parts cannot hold a modifier.
        var parts = value.Split('+', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
        if (parts.Length < 2)
        {
            return false;
        }
        // The key part is matched to a Key member name, ignoring case, as Format writes it.
        if (!System.Enum.TryParse(parts[^1], ignoreCase: true, out Key key))
        {
            return false;
        }
        var modifiers = ModifierKeys.None;
        foreach (var part in parts[..^1])
        {
            if (part.Equals("Ctrl", System.StringComparison.OrdinalIgnoreCase) || part.Equals("Control", System.StringComparison.OrdinalIgnoreCase))
            {
                modifiers |= ModifierKeys.Control;
            }
            else if (part.Equals("Shift", System.StringComparison.OrdinalIgnoreCase))
            {
                modifiers |= ModifierKeys.Shift;
            }
            else if (part.Equals("Alt", System.StringComparison.OrdinalIgnoreCase))
            {
                modifiers |= ModifierKeys.Alt;
            }
            else if (part.Equals("Win", System.StringComparison.OrdinalIgnoreCase) || part.Equals("Windows", System.StringComparison.OrdinalIgnoreCase))
            {
                modifiers |= ModifierKeys.Windows;
            }
            else
            {
                // One unknown modifier word rejects the whole string, leaving that action's
                // current gesture in place.
                return false;
            }
        }
        // Parsed gestures pass the same checks as typed ones, including the KeyGesture
        // constructor's own.
        return TryCreateGesture(key, modifiers, out gesture);
    }
}
