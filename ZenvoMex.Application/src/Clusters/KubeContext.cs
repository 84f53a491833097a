namespace ZenvoMex.Application.Clusters;

using ZenvoMex.Domain.Clusters;

using Jalronor.Sdk.Desktop.Connections;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Tunnels.Ssh;

using System.Security.Cryptography;
using System.Text;

/// <summary>A loaded context as a connection target: the work that makes it exist when it does not.</summary>
/// <remarks>
/// Tunnel is null because nothing here dials the cluster through one.
/// </remarks>
public sealed record KubeContext : IConnectionTarget
{
    /// <summary>The name of the context.</summary>
    ///
    /// <returns>The name of the context, whether or not it has an entry that can be loaded over.</returns>
    public required string Name { get; init; }

    /// <summary>The merge that would make the kubeconfig name, or <c>null</c> when it names already.</summary>
    ///
    /// <returns>The work, or <c>null</c> when there is none to do.</returns>
    public NewContext? Unwritten { get; init; }

    /// <summary>From the name alone, not what the file holds, so the identity does not move if it is edited.</summary>
    public SavedProjectId Id => IdOf(Name);

    /// <summary>Nothing is stored, since there is nothing to store.</summary>
    ///
    /// <returns>An empty list, always.</returns>
    public IReadOnlyList<string> SecretsNeeded => Array.Empty<string>();

    /// <summary>Nothing is stored, as <see cref="SecretsNeeded" />.</summary>
    ///
    /// <returns>An empty list, always.</returns>
    public IReadOnlyList<string> SecretsOptional => Array.Empty<string>();

    /// <summary>No tunnel settings, since nothing here picks the agent up first.</summary>
    public SshTunnelSettings? Tunnel => null;

    /// <summary>The identity a context has before it has one, since it is the name and nothing else.</summary>
    ///
    /// <param name="context">The name, as the file and <see cref="Domain.Clusters.ClusterContext.Name" /> rest it on.</param>
    ///
    /// <returns>What <see cref="Id" /> is once the context has one set.</returns>
    public static SavedProjectId IdOf(string context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Hashing the UTF-8 name makes the identity depend only on the name: the same name always
        // gives the same id, across runs and machines.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(context));

        // A SHA-256 digest is 32 bytes; only the first 16 fill the Guid, which needs exactly 16.
        // Names differing only in case hash differently, so they are different ids.
        return new SavedProjectId(new Guid(hash.AsSpan(0, 16)));
    }
}
