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
    /// Gets whether the '<paramref name="key"/>' event deletes the selected item.
    /// </summary>
    public bool Deletes(KeyboardEventArgs key)
    {
        // A null event throws ArgumentNullException under the parameter name "key"; every keyboard
        // query here keeps that rule.
        ArgumentNullException.ThrowIfNull(key, "key");
        // Every modifier is pinned, so adding Shift, Alt or another modifier to the delete chord
        // yields false rather than a different action.
        return IsMac ?
            key is { Key: "Backspace", MetaKey: true, ShiftKey: false, AltKey: false, CtrlKey: false }
            : key is { Key: "Delete", ShiftKey: false, AltKey: false, CtrlKey: false, MetaKey: false };
    }

    /// <summary>
    /// Gets whether the '<paramref name="key"/>' event opens the preferences.
    /// </summary>
    public bool OpensTheSettings(KeyboardEventArgs key) => CommandAnd(key, ",");

    /// <summary>
    /// Gets whether the '<paramref name="key"/>' event creates a new Projection.
    /// </summary>
    public bool Creates(KeyboardEventArgs key) => CommandAnd(key, "n");

    /// <summary>
    /// Gets whether the '<paramref name="key"/>' event opens a Projection.
    /// </summary>
    public bool Opens(KeyboardEventArgs key) => CommandAnd(key, "o");

    /// <summary>
    /// Gets whether the '<paramref name="key"/>' event selects all contained values.
    /// </summary>
    public bool SelectsAll(KeyboardEventArgs key) => CommandAnd(key, "a");

    /// <summary>
    /// Gets whether the '<paramref name="key"/>' event opens a finding-box.
    /// </summary>
    public bool Finds(KeyboardEventArgs key) => CommandAnd(key, "f");

    /// <summary>
    /// Gets whether the '<paramref name="key"/>' event saves the current Projection.
    /// </summary>
    public bool Saves(KeyboardEventArgs key) => CommandAnd(key, "s");

    /// <summary>
    /// Gets whether the '<paramref name="key"/>' event closes the current tab.
    /// </summary>
    public bool ClosesTheTab(KeyboardEventArgs key) => CommandAnd(key, "w");

    /// <summary>
    /// Gets the tab-switch step of the '<paramref name="key"/>' event: zero for nothing, 1 to the next tab, -1 to the previous tab, wrapping around.
    /// </summary>
    public int TabStep(KeyboardEventArgs key)
    {
        ArgumentNullException.ThrowIfNull(key, "key");
        // Tab switching uses Ctrl+Tab on both platforms, with Shift reversing the direction; Shift
        // is left free in the pattern so it can pick the sign.
        return
            key is { Key: "Tab", CtrlKey: true, AltKey: false, MetaKey: false } ?
                key.ShiftKey ?
                    -1
                    : 1
                : 0;
    }

    /// <summary>
    /// Gets the tab-move step of the '<paramref name="key"/>' event: zero for nothing, 1 to the right, -1 to the left, wrapping around.
    /// </summary>
    public int TabMoveStep(KeyboardEventArgs key)
    {
        ArgumentNullException.ThrowIfNull(key, "key");
        // Moving a tab is ⌘⇧ plus a left or right arrow on macOS and Ctrl+Shift plus PageUp or
        // PageDown elsewhere; any other key under the right modifiers still returns 0.
        return IsMac ?
            key is { MetaKey: true, ShiftKey: true, CtrlKey: false, AltKey: false } ?
                key.Key switch
                {
                    "ArrowLeft" => -1,
                    "ArrowRight" => 1,
                    _ => 0
                }
                : 0
            : key is { CtrlKey: true, ShiftKey: true, MetaKey: false, AltKey: false } ?
                key.Key switch
                {
                    "PageUp" => -1,
                    "PageDown" => 1,
                    _ => 0
                }
                : 0;
    }

    /// <summary>
    /// Gets whether the '<paramref name="key"/>' event maximizes/restores the current app-window.
    /// </summary>
    public bool Maximizes(KeyboardEventArgs key)
    {
        ArgumentNullException.ThrowIfNull(key, "key");
        // Matches on the physical Code rather than Key, so the chord holds whatever character the
        // layout and Shift produce on that key.
        return key.Code == "Quote"
        && (IsMac
            ? key is { MetaKey: true, ShiftKey: true, CtrlKey: false, AltKey: false }
            : key is { CtrlKey: true, ShiftKey: true, AltKey: false, MetaKey: false });
    }

    /// <summary>
    /// Gets the occurrence-seek step of the '<paramref name="key"/>' event: zero for nothing, 1 to the next occurrence, -1 to the previous occurrence, wrapping around.
    /// </summary>
    public int OccurrenceStep(KeyboardEventArgs key)
    {
        ArgumentNullException.ThrowIfNull(key, "key");
        // F3 with no command modifiers steps forward, and Shift+F3 steps back; the same on both
        // platforms.
        return key is { Key: "F3", CtrlKey: false, AltKey: false, MetaKey: false }
                   ? key.ShiftKey
                       ? -1
                       : 1
                   : 0;
    }

    /// <summary>
    /// Gets whether the given layout opens its aside-panel, regardless of platform: the side-menu on macOS, the aside‑panel elsewhere.
    /// </summary>
    public bool OpensAside(bool onMac, bool elsewhere) => IsMac ? onMac : elsewhere;

    /// <summary>
    /// Gets whether the '<paramref name="click"/>' event toggles a modifier-and-click selection (<strong>CTRL</strong> on Windows, <strong>⌘</strong> on macOS).
    /// </summary>
    public bool Toggles(MouseEventArgs click)
    {
        ArgumentNullException.ThrowIfNull(click, "click");

        // Only the platform's own modifier may be held, and the other must be up; Shift and Alt
        // are not checked.
        return IsMac
            ? click is { MetaKey: true, CtrlKey: false }
            : click is { CtrlKey: true, MetaKey: false };
    }

    /// <summary>
    /// Gets whether the '<paramref name="key"/>' event opens the node's contextual menu (Apps key, ⇧F10).
    /// </summary>
    public bool OpensTheMenu(KeyboardEventArgs key)
    {
        ArgumentNullException.ThrowIfNull(key, "key");
        // Shift+F10 leaves the other modifiers unchecked, so Ctrl+Shift+F10 also opens the menu.
        return key.Key == "ContextMenu" || (key is { Key: "F10", ShiftKey: true });
    }

    /// <summary>
    /// Gets the shortcut that deletes the selected item, the one <see cref="Deletes"/> hears.
    /// </summary>
    public KeyShortcut DeleteShortcut => IsMac
        ? new KeyShortcut { Key = "Backspace", Command = true }
        : new KeyShortcut { Key = "Delete" };

    /// <summary>
    /// Gets whether the '<paramref name="key"/>' event presses the '<paramref name="shortcut"/>': its key, without regard to case,
    /// with exactly its modifiers, Command being ⌘ on macOS and <strong>CTRL</strong> elsewhere.
    /// </summary>
    public bool Presses(KeyShortcut shortcut, KeyboardEventArgs key)
    {
        ArgumentNullException.ThrowIfNull(shortcut, nameof(shortcut));
        ArgumentNullException.ThrowIfNull(key, "key");
        var command = IsMac ? key.MetaKey : key.CtrlKey;
        var other = IsMac ? key.CtrlKey : key.MetaKey;
        return string.Equals(key.Key, shortcut.Key, StringComparison.OrdinalIgnoreCase)
               && command == shortcut.Command && key.ShiftKey == shortcut.Shift && key.AltKey == shortcut.Alt && !other;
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

        var written = new System.Text.StringBuilder();
        // Command is written as "Ctrl" off macOS, and the order is Ctrl, Alt, Shift with "+"
        // between; for example all three plus S gives "Ctrl+Alt+Shift+S".
        foreach (var (held, name) in new[] { (shortcut.Command, "Ctrl"), (shortcut.Alt, "Alt"), (shortcut.Shift, "Shift") })
        {
            if (held)
            {
                written.Append(name).Append('+');
            }
        }

        return written.Append(shortcut.Key).ToString();
    }

    /// <summary>
    /// Shared test for the plain Command-or-Control chords: the key matches without regard to case,
    /// so "S" counts as "s", but Shift must be up, which makes the Shift-chord form never match.
    /// </summary>
    private bool CommandAnd(KeyboardEventArgs key, string letter)
    {
        ArgumentNullException.ThrowIfNull(key, "key");
        // Each platform pins its command modifier on and the other three off, so Ctrl+S on macOS
        // and Meta+S elsewhere are both rejected.
        return string.Equals(key.Key, letter, StringComparison.OrdinalIgnoreCase)
               && (IsMac
                   ? key is { MetaKey: true, ShiftKey: false, AltKey: false, CtrlKey: false }
                   : key is { CtrlKey: true, ShiftKey: false, AltKey: false, MetaKey: false });
    }
}
