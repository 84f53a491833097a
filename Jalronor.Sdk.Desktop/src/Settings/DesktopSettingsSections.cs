using System.Runtime.CompilerServices;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Channels;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>A section an app adds to the settings file: its key, its JSON and its default.</summary>
public interface IDesktopSettingsSection<T>
{
    string Key { get; }

    JsonTypeInfo<T> TypeInfo { get; }

    T Default { get; }
}

internal sealed record DesktopSettingsSection<T>(string Key, JsonTypeInfo<T> TypeInfo, T Default) : IDesktopSettingsSection<T>;

/// <summary>A section's value in force, and word of each change.</summary>
public sealed class DesktopSettingsSectionState<T>
{
    readonly IDesktopSettingsSection<T> _section;
    readonly DesktopSettingsFile _file;
    readonly Lock _lock = new();
    bool _read;
    T _current = default!;

    internal DesktopSettingsSectionState(IDesktopSettingsSection<T> section, DesktopSettingsFile file)
    {
        _section = section;
        _file = file;
    }

    /// <summary>The value in force; read from the settings file the first time.</summary>
    public T Current
    {
        get
        {
            lock (_lock)
            {
                if (_read)
                    return _current;
            }
            var read = _file.Read(_section.Key, _section.TypeInfo) ?? _section.Default;
            lock (_lock)
            {
                if (!_read)
                {
                    _current = read;
                    _read = true;
                }
                return _current;
            }
        }
    }

    /// <summary>Raised with the new value whenever the value in force changes.</summary>
    public event Action<T>? Changed;

    internal void Set(T value)
    {
        lock (_lock)
        {
            if (_read && EqualityComparer<T>.Default.Equals(_current, value))
                return;
            _current = value;
            _read = true;
        }
        Changed?.Invoke(value);
    }
}

/// <summary>The section's value in force, then each new one, until cancelled.</summary>
public sealed record WatchDesktopSettingsSection<T> : IStreamQuery<T>;

/// <summary>Keeps <see cref="Value"/> as the section's value in the settings file and puts it in force.</summary>
public sealed record SaveDesktopSettingsSection<T>(T Value) : ICommand;

internal sealed class WatchDesktopSettingsSectionHandler<T>(DesktopSettingsSectionState<T> state)
    : IStreamQueryHandler<WatchDesktopSettingsSection<T>, T>
{
    public async IAsyncEnumerable<T> Handle(WatchDesktopSettingsSection<T> query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var changes = Channel.CreateUnbounded<T>(new UnboundedChannelOptions { SingleReader = true });
        void Take(T value) => changes.Writer.TryWrite(value);
        state.Changed += Take;
        try
        {
            yield return state.Current;
            while (await changes.Reader.WaitToReadAsync(cancellationToken).ConfigureAwait(false))
            {
                while (changes.Reader.TryRead(out var value))
                    yield return value;
            }
        }
        finally
        {
            state.Changed -= Take;
        }
    }
}

internal sealed class SaveDesktopSettingsSectionHandler<T>(
    IDesktopSettingsSection<T> section, DesktopSettingsFile file, DesktopSettingsSectionState<T> state)
    : ICommandHandler<SaveDesktopSettingsSection<T>>
{
    public async Task HandleAsync(SaveDesktopSettingsSection<T> command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        await file.WriteAsync(section.Key, command.Value, section.TypeInfo, cancellationToken).ConfigureAwait(false);
        state.Set(command.Value);
    }
}
