/*
 * Carries YAML text together with an optional declared string.
 */
namespace ZenvoMex.Application.Resources;

public sealed record WatchedManifest
{
    public required string Yaml { get; init; }

    public string? Declared { get; init; }
}
