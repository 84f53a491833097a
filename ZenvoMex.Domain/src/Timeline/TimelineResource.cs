namespace ZenvoMex.Domain.Timeline;

/// <summary>
/// The thing a timeline entry is about.
/// </summary>
public sealed record TimelineResource
{
    /// <summary>
    /// The kind of the thing, written as a string.
    /// </summary>
    public required string Kind { get; init; }
    public string? Namespace { get; init; }
    public required string Name { get; init; }

    public static TimelineResource Of(string kind, string? @namespace, string name)
        => new() { Kind = kind, Namespace = @namespace, Name = name };

    /// <summary>
    /// Without a namespace the text has two parts, as in Kind/Name; with one, three parts.
    /// </summary>
    public override string ToString()
        => Namespace is null ? $"{Kind}/{Name}" : $"{Kind}/{Namespace}/{Name}";
}
