using System;
using System.Collections.Generic;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Domain.Clusters;

/// <summary>The errors raised while locating or reading a kubeconfig.</summary>
public static class KubeconfigErrors
{
    /// <summary>The code given when no kubeconfig could be located anywhere searched.</summary>
    public const string MissingCode = "kubeconfig.missing";

    /// <summary>The code given when a located kubeconfig cannot be read.</summary>
    public const string UnreadableCode = "kubeconfig.unreadable";

    /// <summary>The error raised when no kubeconfig was found at any of the locations searched.</summary>
    /// <param name="searched">The locations searched, in the order they were considered.</param>
    /// <returns>The error.</returns>
    public static Error Missing(IReadOnlyCollection<string> searched)
    {
        ArgumentNullException.ThrowIfNull(searched);
        // An empty list would read "No kubeconfig was found at ." and point at nothing, so it is
        // refused.
        if (searched.Count == 0)
        {
            throw new ArgumentException("A kubeconfig is missing from somewhere: name where it was looked for.", nameof(searched));
        }

        // Locations are joined in the order given. ["a", "b"] gives "No kubeconfig was found at a,
        // b." Subjects gets its own copy of the list.
        return new Error { Code = MissingCode, Message = $"No kubeconfig was found at {string.Join(", ", searched)}.", Subjects = [.. searched] };
    }

    /// <summary>The error raised when a kubeconfig cannot be read.</summary>
    /// <param name="path">The path of the file.</param>
    /// <param name="message">What the file system said.</param>
    /// <returns>The error.</returns>
    public static Error Unreadable(string path, string message)
    {
        // The path is the sole subject, so it must not be blank. The message is the file system's
        // text and may be empty but not null.
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentNullException.ThrowIfNull(message);
        return new Error { Code = UnreadableCode, Message = message, Subjects = [path] };
    }
}
