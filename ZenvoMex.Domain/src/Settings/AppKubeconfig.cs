namespace ZenvoMex.Domain.Settings;

/// <summary>
/// Where the app looks for a cluster's config: either the shell's own <c>KUBECONFIG</c>,
/// or a list of files the user picked.
/// </summary>
public sealed record AppKubeconfig
{
    private readonly IReadOnlyList<string> _files = [];
    public static AppKubeconfig Default { get; } = new();

    /// <summary>Which source the config comes from. <see cref="Files"/> only matter for <c>Files</c>.</summary>
    public AppKubeconfigSource Source { get; init; }

    /// <summary>Paths, deduped; the order you chose them in is the order wanted on the command line.</summary>
    public IReadOnlyList<string> Files
    {
        get => _files;
        init
        {
            ArgumentNullException.ThrowIfNull(value);
            // Distinct keeps each path's first occurrence in its original order, so [a, b, a]
            // becomes [a, b]. Paths differing only in case stay apart.
            var deduped = new List<string>(value.Distinct(StringComparer.Ordinal));
            _files = [.. deduped];
        }
    }

    /// <summary>
    /// True once there is something for the app to pass: always for <c>Environment</c> (it defers to
    /// the shell), only when at least one file is chosen for <c>Files</c>.
    /// </summary>
    public bool IsComplete =>
        Source is AppKubeconfigSource.Environment || _files.Count > 0;

    /// <summary>A copy with <paramref name="path"/> added at the end (a no-op if already there).</summary>
    public AppKubeconfig Adding(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        // A path already present is dropped by the dedupe in Files and keeps its earlier place, so
        // [a, b] plus a stays [a, b].
        return this with { Files = [.. _files, path] };
    }

    /// <summary>A copy with <paramref name="path"/> removed (a no-op if it was not there).</summary>
    public AppKubeconfig Removing(string path)
    {
        return this with { Files = [.. _files.Where(file => !string.Equals(file, path, StringComparison.Ordinal))] };
    }

    /// <summary>A copy with <paramref name="path"/> moved one step earlier (a no-op when first or absent).</summary>
    public AppKubeconfig MovingUp(string path) => Swapping(IndexOf(path), IndexOf(path) - 1);

    /// <summary>A copy with <paramref name="path"/> moved one step later (a no-op when last or absent).</summary>
    public AppKubeconfig MovingDown(string path) => Swapping(IndexOf(path), IndexOf(path) + 1);

    /// <summary>
    /// Compares the paths in order, not the list reference, so [a, b] and [b, a] are unequal.
    /// </summary>
    public bool Equals(AppKubeconfig? other) =>
        other is not null
        && Source == other.Source
        && _files.SequenceEqual(other._files, StringComparer.Ordinal);

    /// <summary>
    /// Hashes the same things Equals compares: the source, then each path in order.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Source);
        foreach (var file in _files)
            hash.Add(file, StringComparer.Ordinal);

        return hash.ToHashCode();
    }

    private int IndexOf(string path)
    {
        for (var index = 0; index < _files.Count; index++)
        {
            if (string.Equals(_files[index], path, StringComparison.Ordinal))
                return index;
        }

        return -1;
    }

    private AppKubeconfig Swapping(int one, int other)
    {
        // Rejects an absent path (index -1) and the ends, since MovingUp on the first path asks
        // for index -1.
        if (one < 0 || other < 0 || one >= _files.Count || other >= _files.Count)
            return this;

        // The swap happens on a copy, so this instance's list stays unchanged.
        var files = _files.ToArray();
        (files[one], files[other]) = (files[other], files[one]);
        return this with { Files = files };
    }
}
