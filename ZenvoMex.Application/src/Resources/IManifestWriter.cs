using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Serialises a manifest mapping back into YAML text (<c>client.md</c> "Applying Manifests").
/// </summary>
public interface IManifestWriter
{
    /// <param name="manifest">The mapping - already folded with the segments' edits.</param>
    string Write(ManifestMapping manifest);
}
