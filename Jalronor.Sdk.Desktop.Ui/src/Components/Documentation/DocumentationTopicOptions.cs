namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>How one documentation topic is written up.</summary>
public sealed class DocumentationTopicOptions
{
    /// <summary>True when the topic shows a picture captured from the running app. False by default.</summary>
    public bool Captured { get; set; }

    /// <summary>The keys of the help topics listed under this one. Empty by default.</summary>
    public IReadOnlyList<string> Help { get; set; } = [];
}
