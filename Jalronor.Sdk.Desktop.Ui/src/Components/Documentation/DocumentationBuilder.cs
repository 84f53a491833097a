namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>Collects the documentation topics to register.</summary>
public sealed class DocumentationBuilder
{
    private readonly List<DocumentationTopic> _topics = [];
    private readonly Type _texts;

    internal DocumentationBuilder(Type texts) => _texts = texts;

    /// <summary>The topics registered so far, in the order they were added.</summary>
    internal IReadOnlyList<DocumentationTopic> Registered => _topics;

    /// <summary>Registers the topic <paramref name="id"/>, written up as <paramref name="options"/> says.</summary>
    public DocumentationBuilder Topic(string id, Action<DocumentationTopicOptions>? options)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(id);

        if (_topics.Any(topic => topic.Id == id)) throw new ArgumentException($"The topic '{id}' is already registered.", nameof(id));

        var written = new DocumentationTopicOptions();
        options?.Invoke(written);
        _topics.Add(new() { Id = id, Captured = written.Captured, Help = written.Help, Texts = _texts });
        return this;
    }
}
