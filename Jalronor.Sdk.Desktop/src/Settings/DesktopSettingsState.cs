namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>The desktop settings in force, and word of each change.</summary>
public sealed class DesktopSettingsState
{
    internal const string Key = "desktop";

    readonly DesktopSettingsFile _file;
    readonly Lock _lock = new();
    DesktopSettings? _current;

    internal DesktopSettingsState(DesktopSettingsFile file) => _file = file;

    /// <summary>The settings in force; read from the settings file the first time.</summary>
    public DesktopSettings Current
    {
        get
        {
            if (_current is { } current)
                return current;
            var read = _file.Read(Key, DesktopJsonContext.Default.DesktopSettings) ?? DesktopSettings.Default;
            lock (_lock)
                return _current ??= read;
        }
    }

    /// <summary>Raised with the new settings whenever those in force change.</summary>
    public event Action<DesktopSettings>? Changed;

    internal void Set(DesktopSettings settings)
    {
        lock (_lock)
        {
            if (_current == settings)
                return;
            _current = settings;
        }
        Changed?.Invoke(settings);
    }
}
