namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>One of the values a <see cref="HeaderChoice"/> offers.</summary>
public sealed record HeaderChoiceOption
{
    public required string Key { get; init; }

    public required string Label { get; init; }
}
