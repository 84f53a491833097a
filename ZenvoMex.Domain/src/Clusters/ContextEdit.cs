using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Domain.Clusters;

/// <summary>The names a context is filed under.</summary>
public sealed record ContextEdit
{
    /// <summary>The name of the context: what the list shows and what is switched to.</summary>
    public required string Name { get; init; }
    /// <summary>The name of the cluster the context speaks to.</summary>
    public required string Cluster { get; init; }
    /// <summary>The name of the user the context speaks as.</summary>
    public required string User { get; init; }
    /// <summary>The namespace the work stays in, where the context names one.</summary>
    public string? Namespace { get; init; }

    /// <summary>A copy with the name trimmed, and the namespace trimmed or dropped where it is blank.</summary>
    /// <returns>The copy, trimmed.</returns>
    public ContextEdit Trimmed() => this with { Name = Name.Trim(), Namespace = string.IsNullOrWhiteSpace(Namespace) ? null : Namespace.Trim() };

    /// <summary>Checks the names against what the file declares.</summary>
    /// <param name="file">The file the names ask to be filed in.</param>
    /// <param name="original">The arrangement as the file had it: a rename then does not count as a collision with itself.</param>
    /// <returns>The result: whether the file accepts the arrangement.</returns>
    public Result CheckAgainst(KubeconfigDeclarations file, ContextEdit original)
    {
        ArgumentNullException.ThrowIfNull(file);
        ArgumentNullException.ThrowIfNull(original);
        // Only Name and Namespace are trimmed. Cluster and User are compared exactly as given, and
        // the trimmed name is compared with original.Name as it stands.
        var edit = Trimmed();
        if (edit.Name.Length == 0)
        {
            return Result.Failure(ContextEditErrors.EmptyName());
        }

        // The comparison is ordinal, so "Prod" and "prod" are different names. Keeping the
        // original name skips the duplicate check, so a context never collides with itself.
        if (!string.Equals(edit.Name, original.Name, StringComparison.Ordinal) && file.Contexts.Contains(edit.Name, StringComparer.Ordinal))
        {
            return Result.Failure(ContextEditErrors.DuplicateName(edit.Name));
        }

        // An unchanged cluster passes even if the file does not declare it, so an incomplete
        // context can be edited without first repairing that reference.
        if (!string.Equals(edit.Cluster, original.Cluster, StringComparison.Ordinal) && !file.Clusters.Contains(edit.Cluster, StringComparer.Ordinal))
        {
            return Result.Failure(ContextEditErrors.UnknownCluster(edit.Cluster));
        }

        if (!string.Equals(edit.User, original.User, StringComparison.Ordinal) && !file.Users.Contains(edit.User, StringComparer.Ordinal))
        {
            return Result.Failure(ContextEditErrors.UnknownUser(edit.User));
        }

        // Checks run in order (empty name, duplicate, cluster, user), and only the first failure
        // is reported.
        return Result.Success();
    }
}
