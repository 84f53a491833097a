using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>The documents written with YamlDotNet.</summary>
/// <remarks>
/// The formatting is the one in ManifestYaml.
/// </remarks>
internal sealed class ManifestWriter : IManifestWriter
{
    /// <inheritdoc/>
    public string Write(ManifestMapping manifest) => ManifestYaml.Of(manifest);
}
