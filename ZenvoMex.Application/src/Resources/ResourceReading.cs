using Jalronor.Sdk.Domain;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// What a cluster says a specific resource is, at the moment read.
/// </summary>
public sealed class ResourceReading
{
    /// <summary>
    /// Only Read and Failed build a reading, so a failed one never carries yaml, version or a
    /// declared name.
    /// </summary>
    private ResourceReading(string? yaml, string? version, Result outcome)
    {
        Yaml = yaml;
        Version = version;
        Outcome = outcome;
    }

    /// <summary>
    /// Gets the resource, as it is declared.
    /// </summary>
    public string? Yaml { get; }

    /// <summary>
    /// Gets the version, exactly as the cluster keeps it: the one to put back, to change the resource without overwriting
    /// whatever has been done since it was read, with.
    /// </summary>
    public string? Version { get; }

    /// <summary>
    /// Gets the name, in the case its manifest spells it, when the kind's name is not written the one way there is to
    /// write it per installation, and so comes back in the case its manifest answers to.
    /// </summary>
    public string? Declared { get; private init; }

    /// <summary>
    /// Gets whether or not the cluster read it.
    /// </summary>
    public Result Outcome { get; }

    /// <summary>
    /// Describes cluster's read.
    /// </summary>
    /// <param name="yaml">The resource.</param>
    /// <param name="version">The version.</param>
    /// <param name="declared">The name the manifest spells.</param>
    /// <returns>What the cluster says.</returns>
    public static ResourceReading Read(string yaml, string? version, string? declared = null)
    {
        // A successful read always has yaml; null yaml is left for Failed.
        ArgumentNullException.ThrowIfNull(yaml);

        // Declared is set only here, and stays null whenever the caller passes no name.
        return new ResourceReading(yaml, version, Result.Success())
        {
            Declared = declared
        };
    }

    /// <summary>
    /// Describes a cluster from which the resource could not be read.
    /// </summary>
    /// <param name="error">Explains why.</param>
    /// <returns>What the cluster says.</returns>
    public static ResourceReading Failed(Error error) => new(null, null, Result.Failure(error));
}
