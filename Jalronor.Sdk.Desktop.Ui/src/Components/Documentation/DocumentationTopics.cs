namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>The product's documentation topics, in the order they were registered.</summary>
public sealed class DocumentationTopics
{
    public DocumentationTopics(IEnumerable<DocumentationTopic> topics)
    {
        ArgumentNullException.ThrowIfNull(topics);

        All = topics.ToList();
    }

    /// <summary>Every registered topic.</summary>
    public IReadOnlyList<DocumentationTopic> All { get; }
}
