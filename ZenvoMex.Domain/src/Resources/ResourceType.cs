namespace ZenvoMex.Domain.Resources;

/// <summary>An open resource type: its <c>GroupVersion</c>, its kind and plural, and whether it lives in a namespace.</summary>
/// <remarks>Just the addressing a <c>GET</c> or <c>watch</c> of an arbitrary type's items needs.
/// <para><see cref="Group"/> is empty for core. <see cref="Plural"/> is the name the API server serves it under.</para></remarks>
public sealed record ResourceType
{
    /// <summary>The API group, or empty for a core type.</summary>
    public required string Group { get; init; }

    /// <summary>The version.</summary>
    public required string Version { get; init; }

    /// <summary>The kind, in PascalCase.</summary>
    public required string Kind { get; init; }

    /// <summary>The plural resource name the API server serves it under.</summary>
    public required string Plural { get; init; }

    /// <summary>Whether items of this type live in a namespace.</summary>
    public required bool IsNamespaced { get; init; }

    /// <summary><c>group/version</c>, or just the version for a core type.</summary>
    public string ApiVersion => Group.Length == 0 ? Version : $"{Group}/{Version}";
}
