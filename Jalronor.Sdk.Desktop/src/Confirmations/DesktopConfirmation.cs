namespace Jalronor.Sdk.Desktop.Confirmations;

/// <summary>A question the desktop asks before an action.</summary>
public sealed record DesktopConfirmation
{
    /// <summary>Tells the question apart from every other.</summary>
    public required string Key { get; init; }

    public DesktopConfirmationSkipping Skipping { get; init; }
}

/// <summary>Whether the user may choose not to be asked again.</summary>
public enum DesktopConfirmationSkipping
{
    Skippable,

    AlwaysAsked,
}

/// <summary>A skippable question as the settings list it: its label and hint among <see cref="Labels"/>, and its setting's key.</summary>
public sealed record SkippableConfirmation
{
    public required DesktopConfirmation Confirmation { get; init; }

    /// <summary>The type whose localized strings hold <see cref="Label"/> and <see cref="Hint"/>.</summary>
    public required Type Labels { get; init; }

    public required string Label { get; init; }

    /// <summary>The key of the user's answer in the settings file.</summary>
    public required string Setting { get; init; }

    public required string Hint { get; init; }
}
