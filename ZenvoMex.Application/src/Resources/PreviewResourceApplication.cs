/*
 * Query to preview applying YAML, against an existing resource when one is given, otherwise as a
 * creation.
 */
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

public sealed record PreviewResourceApplication : IQuery<ResourceApplicationPreview>
{
    public required string Context { get; init; }
    /// <summary>
    /// When null, the handler previews a creation and falls back to Namespace.
    /// </summary>
    public ResourceIdentity? Resource { get; init; }
    public string? Namespace { get; init; }
    public required string Yaml { get; init; }
}
