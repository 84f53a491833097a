using System;
using System.Collections.Generic;
using System.Threading;
using Jalronor.Sdk.Ui.Components.Feedback;

namespace Jalronor.Sdk.Desktop.Ui.Components.Feedback;

/// <summary>
/// Composes window-shell notifications for a desktop host.
/// </summary>
/// <remarks>
/// The window owns this component's lifetime, preserving its notifications across
/// Blazor WebView navigation while acquiring no native resource.
/// </remarks>
/// <param name="time">The timing abstraction used for notification expiry.</param>
/// <exception cref="ArgumentNullException"><paramref name="time"/> is <c>null</c>.</exception>
public sealed class WindowNotificationCentre(TimeProvider time) : IDisposable
{
    /// <summary>
    /// The lifetime of non-persistent notifications.
    /// </summary>
    public static readonly TimeSpan SuccessLifetime = TimeSpan.FromSeconds(5);

    private readonly TimeProvider _time = time
        ?? throw new ArgumentNullException(nameof(time));

    private readonly Lock _gate = new();
    private readonly List<NotificationItem> _items = [];
    private readonly Dictionary<string, ITimer> _timers = new(StringComparer.Ordinal);

    /// <summary>
    /// Occurs after the displayed notifications change.
    /// </summary>
    public event Action? Changed;

    /// <summary>
    /// Gets the currently displayed notifications.
    /// </summary>
    public IReadOnlyList<NotificationItem> Items
    {
        get
        {
            using (_gate.EnterScope())
            {
                // Returns a copy, so callers can enumerate it without holding the gate while other
                // threads change the list.
                return [.. _items];
            }
        }
    }

    /// <summary>
    /// Displays a notification, replacing an existing one with the same key.
    /// </summary>
    /// <param name="item">The notification to display.</param>
    /// <returns>The notification's key.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="item"/> is <c>null</c>.</exception>
    public string Show(NotificationItem item)
    {
        ArgumentNullException.ThrowIfNull(item);

        // A null or blank key is replaced with a fresh 32-digit GUID, so the item can still be
        // closed or expired by key; callers need the returned key.
        NotificationItem shown = string.IsNullOrWhiteSpace(item.Key)
            ? item with { Key = Guid.NewGuid().ToString("N") }
            : item;

        using (_gate.EnterScope())
        {
            int index = _items.FindIndex(
                existing => existing.Key == shown.Key);
            if (index < 0)
            {
                _items.Add(shown);
            }
            else
            {
                _items[index] = shown;
            }

            // A replacement resets expiry: the old timer always stops, and only a collapsed
            // success item gets a new full five-second lifetime.
            StopTime(shown.Key);
            if (shown is { Kind: NotificationKind.Success, Expanded: false })
            {
                StartTime(shown.Key);
            }
        }
        // Raised outside the gate, so handlers never run while it is held.
        Changed?.Invoke();
        return shown.Key;
    }

    /// <summary>
    /// Closes the notification with the given key.
    /// </summary>
    /// <param name="key">The notification key.</param>
    public void Close(string key)
    {
        using (_gate.EnterScope())
        {
            // An unknown key changes nothing and raises no event.
            if (_items.RemoveAll(item => item.Key == key) == 0)
            {
                return;
            }
            StopTime(key);
        }
        Changed?.Invoke();
    }

    /// <summary>
    /// Expands or collapses a notification.
    /// </summary>
    /// <param name="key">The notification key.</param>
    /// <param name="expanded"><c>true</c> to expand the notification.</param>
    public void Expand(string key, bool expanded)
    {
        using (_gate.EnterScope())
        {
            int index = _items.FindIndex(
                item => item.Key == key);
            if (index < 0 || _items[index].Expanded == expanded)
            {
                return;
            }

            _items[index] = _items[index] with { Expanded = expanded };
            // Expanding stops expiry. Collapsing a success item starts a new five-second lifetime
            // rather than resuming the old one.
            StopTime(key);
            NotificationItem item = _items[index];
            if (item is { Kind: NotificationKind.Success, Expanded: false })
            {
                StartTime(key);
            }
        }
        Changed?.Invoke();
    }

    /// <summary>
    /// Stops expiry timers.
    /// Displayed notifications remain until the host is torn down.
    /// </summary>
    public void Dispose()
    {
        using (_gate.EnterScope())
        {
            foreach (ITimer timer in _timers.Values)
            {
                timer.Dispose();
            }
            _timers.Clear();
        }
    }

    private void StartTime(string key)
    {
        ITimer? timer = null;
        // The callback passes its own timer so Expire can tell whether that timer is still the
        // current one for this key.
        timer = _time.CreateTimer(
            _ => Expire(key, timer!),
            null,
            SuccessLifetime,
            Timeout.InfiniteTimeSpan);
        _timers[key] = timer;
    }

    private void Expire(string key, ITimer expected)
    {
        using (_gate.EnterScope())
        {
            // A stopped or replaced timer may still fire. The reference check makes that call do
            // nothing, so a newer item with the same key is not removed early.
            if (!_timers.TryGetValue(key, out ITimer? current) ||
                !ReferenceEquals(current, expected))
            {
                return;
            }

            _timers.Remove(key);
            expected.Dispose();
            _items.RemoveAll(item => item.Key == key);
        }
        Changed?.Invoke();
    }

    private void StopTime(string key)
    {
        if (_timers.Remove(key, out ITimer? timer))
        {
            timer.Dispose();
        }
    }
}
