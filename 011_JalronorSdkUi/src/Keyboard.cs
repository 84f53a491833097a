#pragma warning disable CA1031 // do not catch general exception types

using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Concurrent;

namespace Jalronor.Sdk.Ui;

/// <summary>
/// WebUI utilities.
/// </summary>
public sealed class Keyboard
{
    /// <summary>
    /// Gets whether the OS is macOS or iOS.
    /// </summary>
    public required bool IsMac { get; init; }

    /// <summary>
    /// Gets what a page script needs to tell this machine's shortcuts: whether Cmd or Ctrl is the command key.
    /// </summary>
    public object ForScripts => new { isMac = IsMac };

    /// <summary>
    /// Gets the <see cref="Keyboard"/> of this machine.
    /// </summary>
    public static Keyboard OfThisMachine() => new() { IsMac = OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst() || OperatingSystem.IsIOS() };

    /// <summary>
    /// Gets whether the '<paramref name="x"/>' event deletes the selected item.
    /// </summary>
    public bool Deletes(KeyboardEventArgs x)
    {
        // A null event throws ArgumentNullException under the parameter name "key"; every keyboard
        // query here keeps that rule.
        ArgumentNullException.ThrowIfNull(x, "key");
        // Every modifier is pinned, so adding Shift, Alt or another modifier to the delete chord
        // yields false rather than a different action.
        return IsMac ?
            x is { Key: "Backspace", MetaKey: true, ShiftKey: false, AltKey: false, CtrlKey: false }
            : x is { Key: "Delete", ShiftKey: false, AltKey: false, CtrlKey: false, MetaKey: false };
    }

    /// <summary>
    /// Gets whether the '<paramref name="x"/>' event opens the preferences.
    /// </summary>
    public bool OpensTheSettings(KeyboardEventArgs x) => CommandAnd(x, ",");

    /// <summary>
    /// Gets whether the '<paramref name="x"/>' event creates a new <see cref="Projection"/>.
    /// </summary>
    public bool Creates(KeyboardEventArgs x) => CommandAnd(x, "n");

    /// <summary>
    /// Gets whether the '<paramref name="x"/>' event opens a <see cref="Projection"/>.
    /// </summary>
    public bool Opens(KeyboardEventArgs x) => CommandAnd(x, "o");

    /// <summary>
    /// Gets whether the '<paramref name="x"/>' event selects all contained values.
    /// </summary>
    public bool SelectsAll(KeyboardEventArgs x) => CommandAnd(x, "a");

    /// <summary>
    /// Gets whether the '<paramref name="x"/>' event opens a finding-box.
    /// </summary>
    public bool Finds(KeyboardEventArgs x) => CommandAnd(x, "f");

    /// <summary>
    /// Gets whether the '<paramref name="x"/>' event saves the current <see cref="Projection"/>.
    /// </summary>
    public bool Saves(KeyboardEventArgs x) => CommandAnd(x, "s");

    /// <summary>
    /// Gets whether the '<paramref name="x"/>' event closes the current tab.
    /// </summary>
    public bool ClosesTheTab(KeyboardEventArgs x) => CommandAnd(x, "w");

    /// <summary>
    /// Gets the tab-switch step of the '<paramref name="x"/>' event: zero for nothing, 1 to the next tab, -1 to the previous tab, wrapping around.
    /// </summary>
    public int TabStep(KeyboardEventArgs x)
    {
        ArgumentNullException.ThrowIfNull(x, "key");
        // Tab switching uses Ctrl+Tab on both platforms, with Shift reversing the direction; Shift
        // is left free in the pattern so it can pick the sign.
        return
            x is { Key: "Tab", CtrlKey: true, AltKey: false, MetaKey: false } ?
                x.ShiftKey ?
                    -1
                    : 1
                : 0;
    }

    /// <summary>
    /// Gets the tab-move step of the '<paramref name="x"/>' event: zero for nothing, 1 to the right, -1 to the left, wrapping around.
    /// </summary>
    public int TabMoveStep(KeyboardEventArgs x)
    {
        ArgumentNullException.ThrowIfNull(x, "key");
        // Moving a tab is ⌘⇧ plus a left or right arrow on macOS and Ctrl+Shift plus PageUp or
        // PageDown elsewhere; any other key under the right modifiers still returns 0.
        return IsMac ?
            x is { MetaKey: true, ShiftKey: true, CtrlKey: false, AltKey: false } ?
                x.Key switch
                {
                    "ArrowLeft" => -1,
                    "ArrowRight" => 1,
                    _ => 0
                }
                : 0
            : x is { CtrlKey: true, ShiftKey: true, MetaKey: false, AltKey: false } ?
                x.Key switch
                {
                    "PageUp" => -1,
                    "PageDown" => 1,
                    _ => 0
                }
                : 0;
    }

    /// <summary>
    /// Gets whether the '<paramref name="x"/>' event maximizes/restores the current app-window.
    /// </summary>
    public bool Maximizes(KeyboardEventArgs x)
    {
        ArgumentNullException.ThrowIfNull(x, "key");
        // Matches on the physical Code rather than Key, so the chord holds whatever character the
        // layout and Shift produce on that key.
        return x.Code == "Quote"
        && (IsMac
            ? x is { MetaKey: true, ShiftKey: true, CtrlKey: false, AltKey: false }
            : x is { CtrlKey: true, ShiftKey: true, AltKey: false, MetaKey: false });
    }

    /// <summary>
    /// Gets the occurrence-seek step of the '<paramref name="x"/>' event: zero for nothing, 1 to the next occurrence, -1 to the previous occurrence, wrapping around.
    /// </summary>
    public int OccurrenceStep(KeyboardEventArgs x)
    {
        ArgumentNullException.ThrowIfNull(x, "key");
        // F3 with no command modifiers steps forward, and Shift+F3 steps back; the same on both
        // platforms.
        return x is { Key: "F3", CtrlKey: false, AltKey: false, MetaKey: false }
                   ? x.ShiftKey
                       ? -1
                       : 1
                   : 0;
    }

    /// <summary>
    /// Gets whether the given layout opens its aside-panel, regardless of platform: the side-menu on macOS, the aside‑panel elsewhere.
    /// </summary>
    public bool OpensAside(bool x, bool y) => IsMac ? x : y;

    /// <summary>
    /// Gets whether the '<paramref name="x"/>' event toggles a modifier-and-click selection (<strong>CTRL</strong> on Windows, <strong>⌘</strong> on macOS).
    /// </summary>
    public bool Toggles(MouseEventArgs x)
    {
        ArgumentNullException.ThrowIfNull(x, "click");

        // Only the platform's own modifier may be held, and the other must be up; Shift and Alt
        // are not checked.
        return IsMac
            ? x is { MetaKey: true, CtrlKey: false }
            : x is { CtrlKey: true, MetaKey: false };
    }

    /// <summary>
    /// Gets whether the '<paramref name="x"/>' event opens the node's contextual menu (Apps key, ⇧F10).
    /// </summary>
    public bool OpensTheMenu(KeyboardEventArgs x)
    {
        ArgumentNullException.ThrowIfNull(x, "key");
        // Shift+F10 leaves the other modifiers unchecked, so Ctrl+Shift+F10 also opens the menu.
        return x.Key == "ContextMenu" || (x is { Key: "F10", ShiftKey: true });
    }

    /// <summary>
    /// Gets the shortcut that deletes the selected item, the one <see cref="Deletes"/> hears.
    /// </summary>
    public KeyShortcut DeleteShortcut => IsMac
        ? new KeyShortcut { Key = "Backspace", Command = true }
        : new KeyShortcut { Key = "Delete" };

    /// <summary>
    /// Gets whether the '<paramref name="x"/>' event presses the '<paramref name="shortcut"/>': its key, without regard to case,
    /// with exactly its modifiers, Command being ⌘ on macOS and <strong>CTRL</strong> elsewhere.
    /// </summary>
    public bool Presses(KeyShortcut shortcut, KeyboardEventArgs x)
    {
        ArgumentNullException.ThrowIfNull(shortcut, nameof(shortcut));
        ArgumentNullException.ThrowIfNull(x, "key");
        var command = IsMac ? x.MetaKey : x.CtrlKey;
        var other = IsMac ? x.CtrlKey : x.MetaKey;
        return string.Equals(x.Key, shortcut.Key, StringComparison.OrdinalIgnoreCase)
               && command == shortcut.Command && x.ShiftKey == shortcut.Shift && x.AltKey == shortcut.Alt && !other;
    }

    /// <summary>
    /// Gets the <see cref="string"/> representation of the '<paramref name="shortcut"/>'.
    /// </summary>
    public string Write(KeyShortcut shortcut)
    {
        ArgumentNullException.ThrowIfNull(shortcut, nameof(shortcut));
        if (IsMac)
        {
            // macOS order is ⌥, ⇧, ⌘ then the key with no separators; for example
            // Alt+Shift+Command+S gives "⌥⇧⌘S".
            return
                $"{(shortcut.Alt ? "⌥" : null)}{(shortcut.Shift ? "⇧" : null)}{(shortcut.Command ? "⌘" : null)}{shortcut.Key}";
        }

        var z = new System.Text.StringBuilder();
        // Command is written as "Ctrl" off macOS, and the order is Ctrl, Alt, Shift with "+"
        // between; for example all three plus S gives "Ctrl+Alt+Shift+S".
        foreach (var (x, y) in new[] { (shortcut.Command, "Ctrl"), (shortcut.Alt, "Alt"), (shortcut.Shift, "Shift") })
        {
            if (x)
            {
                z.Append(y).Append('+');
            }
        }

        return z.Append(shortcut.Key).ToString();
    }

    /// <summary>
    /// Shared test for the plain Command-or-Control chords: the key matches without regard to case,
    /// so "S" counts as "s", but Shift must be up, which makes the Shift-chord form never match.
    /// </summary>
    private bool CommandAnd(KeyboardEventArgs x, string y)
    {
        ArgumentNullException.ThrowIfNull(x, "key");
        // Each platform pins its command modifier on and the other three off, so Ctrl+S on macOS
        // and Meta+S elsewhere are both rejected.
        return string.Equals(x.Key, y, StringComparison.OrdinalIgnoreCase)
               && (IsMac
                   ? x is { MetaKey: true, ShiftKey: false, AltKey: false, CtrlKey: false }
                   : x is { CtrlKey: true, ShiftKey: false, AltKey: false, MetaKey: false });
    }
}
