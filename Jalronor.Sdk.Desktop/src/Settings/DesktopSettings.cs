namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>The desktop's own settings, the same in every app.</summary>
public sealed record DesktopSettings
{
    public static DesktopSettings Default { get; } = new();

    public DesktopTheme Theme { get; init; } = DesktopTheme.System;

    public DesktopDensity Density { get; init; } = DesktopDensity.Comfortable;

    /// <summary>The culture's name, or null to follow the system.</summary>
    public string? Culture { get; init; }

    public DesktopUpdateChannel UpdateChannel { get; init; } = DesktopUpdateChannel.Stable;
}

public enum DesktopTheme
{
    System,

    Light,

    Dark,

    LightWithLightHeader,

    HighContrast,
}

public enum DesktopDensity
{
    Comfortable,

    Compact,
}

/// <summary>Which releases updates come from.</summary>
public enum DesktopUpdateChannel
{
    Stable,

    Beta,
}
