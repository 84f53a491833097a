namespace ZenvoMex.Application.Clusters;

using ZenvoMex.Domain.Clusters;

using Jalronor.Sdk.Domain;

/// <summary>What <see cref="IKubeconfig.ReadAsync" /> found, whether or not it could find it.</summary>
public sealed class KubeconfigReading
{
    private KubeconfigReading(
        IReadOnlyList<ClusterContext> contexts,
        Result outcome)
    {
        Contexts = contexts;
        Outcome = outcome;
    }

    /// <summary>Every context the files declare, or none when they could not be read.</summary>
    ///
    /// <returns>The read contexts.</returns>
    public IReadOnlyList<ClusterContext> Contexts { get; }

    /// <summary>Whether the files were read, and if not, why.</summary>
    public Result Outcome { get; }

    /// <summary>Begins with the contexts, in the order they were given.</summary>
    /// 
    /// <param name="contexts">The read contexts.</param>
    ///
    /// <returns>The read kubeconfigs.</returns>
    public static KubeconfigReading Read(
        IEnumerable<ClusterContext> contexts)
    {
        ArgumentNullException.ThrowIfNull(contexts);

        // Copied once, so the contexts cannot shift under a caller if the source sequence is lazy
        // or mutated afterwards.
        var read = new List<ClusterContext>();

        read.AddRange(contexts);

        // An empty sequence still reads as a success, with no contexts, which is not the same as a
        // failure.
        return new KubeconfigReading(read, Result.Success());
    }

    /// <summary>Begins with the error, so the first to read is not seen as a complete reading.</summary>
    /// 
    /// <param name="error">What went wrong.</param>
    ///
    /// <returns>The failing reading.</returns>
    public static KubeconfigReading Failed(
        Error error)
    {
        // Always empty on failure, so the only thing a caller can act on is the error.
        return new KubeconfigReading(Array.Empty<ClusterContext>(), Result.Failure(error));
    }
}
