namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>One topic of the product's documentation.</summary>
public sealed record DocumentationTopic
{
    /// <summary>The topic's stable identifier.</summary>
    public required string Id { get; init; }

    /// <summary>True when the topic shows a picture captured from the running app.</summary>
    public bool Captured { get; init; }

    /// <summary>The keys of the help topics listed under this one.</summary>
    public IReadOnlyList<string> Help { get; init; } = [];

    /// <summary>The type whose resources hold the topic's texts.</summary>
    public required Type Texts { get; init; }
}
