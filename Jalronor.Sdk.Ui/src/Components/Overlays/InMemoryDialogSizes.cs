/*
 * Holds dialog sizes in process memory by key, so a size stored with KeepAsync is returned by
 * ReadAsync for the same key until replaced.
 */
using System.Collections.Concurrent;

namespace Jalronor.Sdk.Ui.Components.Overlays;

internal sealed class InMemoryDialogSizes : IDialogSizes {
    /// <summary>
    /// Ordinal comparison makes keys case-sensitive, so "Main" and "main" are separate entries.
    /// </summary>
    readonly ConcurrentDictionary<string, DialogSize> _sizes = new(StringComparer.Ordinal);
    public ValueTask<DialogSize?> ReadAsync(string key, CancellationToken cancellationToken = default) {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        // Yields null for an unstored key; the cancellation token is not checked.
        return ValueTask.FromResult(_sizes.GetValueOrDefault(key));
    }
    public ValueTask KeepAsync(string key, DialogSize size, CancellationToken _ = default) {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        ArgumentNullException.ThrowIfNull(size);
        // Overwrites any earlier size for the key, so the last write wins.
        _sizes[key] = size;
        return ValueTask.CompletedTask;
    }
}
