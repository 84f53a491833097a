using Jalronor.Sdk.Domain;

namespace ZenvoMex.Application.Resources;

/// <summary>What putting one resource to a cluster yielded.</summary>
/// <remarks>
/// Either the resource as the API holds it, or the reason it could not be written: a <see cref="Error"/>
/// and, where the API named them, the <see cref="ResourceCause"/>s and <see cref="ResourceConflict"/>s behind it.
/// </remarks>
public sealed class ResourceWriting
{
    /// <summary>
    /// Only Written and Failed construct this. Yaml and Name are therefore non-null exactly when
    /// Outcome succeeded.
    /// </summary>
    private ResourceWriting(
        string? yaml,
        string? version,
        string? @namespace,
        string? name,
        IReadOnlyList<ResourceCause> causes,
        IReadOnlyList<ResourceConflict> conflicts,
        Result outcome)
    {
        Yaml = yaml;
        Version = version;
        Namespace = @namespace;
        Name = name;
        // Causes and Conflicts are never null. Failed turns missing lists into empty ones, and
        // Written always passes empty lists.
        Causes = causes;
        Conflicts = conflicts;
        Outcome = outcome;
    }

    /// <summary>The resource as serialised, or <see langword="null"/> where the write was refused.</summary>
    public string? Yaml { get; }

    /// <summary>The version of the spec the resource records, or <see langword="null"/> where it is refused.</summary>
    public string? Version { get; }

    /// <summary>The namespace it sits in, or <see langword="null"/> where the write was refused.</summary>
    public string? Namespace { get; }

    /// <summary>The resource's name, or <see langword="null"/> where the write was refused.</summary>
    public string? Name { get; }

    /// <summary>Every place the write was refused at, where the API named them; empty otherwise.</summary>
    public IReadOnlyList<ResourceCause> Causes { get; }

    /// <summary>The resources a conflicting write named; empty where the write did not conflict.</summary>
    public IReadOnlyList<ResourceConflict> Conflicts { get; }

    /// <summary>The verdict of the write.</summary>
    public Result Outcome { get; }

    /// <summary>A write that stood, with the resource as the API holds it afterwards.</summary>
    public static ResourceWriting Written(string yaml, string version, string @namespace, string name)
    {
        // Only yaml and name are checked here; version and namespace are passed through unchecked.
        ArgumentNullException.ThrowIfNull(yaml);
        ArgumentNullException.ThrowIfNull(name);

        return new ResourceWriting(yaml, version, @namespace, name, [], [], Result.Success());
    }

    /// <summary>A write the API refused, with where it did.</summary>
    public static ResourceWriting Failed(
        Error error,
        IReadOnlyList<ResourceCause>? causes = null,
        IReadOnlyList<ResourceConflict>? conflicts = null) =>
        new(null, null, null, null, causes ?? [], conflicts ?? [], Result.Failure(error));
}
