namespace ZenvoMex.Application.Clusters;

using ZenvoMex.Domain.Clusters;

using Jalronor.Sdk.Domain;

/// <summary>Everything <see cref="IKubeconfigDeclarations" /> could read, and the first thing it could not.</summary>
public sealed class KubeconfigDeclarationsReading
{
    private KubeconfigDeclarationsReading(
        IReadOnlyList<KubeconfigDeclarations> files,
        Result outcome)
    {
        Files = files;
        Outcome = outcome;
    }

    /// <summary>What was declared in each file, in the order they were asked for.</summary>
    ///
    /// <returns>One per file read.</returns>
    public IReadOnlyList<KubeconfigDeclarations> Files { get; }

    /// <summary>Whether every file could be read.</summary>
    public Result Outcome { get; }

    /// <summary>Begins with the declarations, in the order they were in.</summary>
    /// 
    /// <param name="files">What was declared in each file.</param>
    ///
    /// <returns>The read kubeconfigs.</returns>
    public static KubeconfigDeclarationsReading Read(
        IEnumerable<KubeconfigDeclarations> files)
    {
        ArgumentNullException.ThrowIfNull(files);

        // Copied into a list of its own, so a lazy or later-changed sequence cannot alter what
        // this reading holds; the order stays the order given.
        var read = new List<KubeconfigDeclarations>();

        read.AddRange(files);

        // A success here carries every file given; an empty input is still a success, with no
        // files.
        return new KubeconfigDeclarationsReading(read, Result.Success());
    }

    /// <summary>Begins with the error, so what was read first is not seen as a complete reading.</summary>
    /// 
    /// <param name="error">What went wrong.</param>
    ///
    /// <returns>The failing reading.</returns>
    public static KubeconfigDeclarationsReading Failed(
        Error error)
    {
        // Nothing read survives a failure, so a caller can never mistake a partial set of files
        // for a complete one.
        return new KubeconfigDeclarationsReading(
            Array.Empty<KubeconfigDeclarations>(),
            Result.Failure(error));
    }
}
