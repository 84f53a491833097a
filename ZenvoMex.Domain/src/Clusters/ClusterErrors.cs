using System;
using System.Globalization;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Domain.Clusters;

/// <summary>The errors of the connection to a cluster.</summary>
public static class ClusterErrors
{
    /// <summary>The code given when the kubeconfig declares no context of the name asked.</summary>
    public const string UnknownContextCode = "cluster.unknown-context";

    /// <summary>The code given when the context names a cluster or a user the kubeconfig does not declare.</summary>
    public const string IncompleteContextCode = "cluster.incomplete-context";

    /// <summary>The code given when the tool cannot be found, cannot be run, or cannot be reached.</summary>
    public const string UnreachableCode = "cluster.unreachable";

    /// <summary>The code given when the cluster answered and refused the credential.</summary>
    public const string CredentialRefusedCode = "cluster.credential-refused";

    /// <summary>The code given when the credential plugin named by the kubeconfig failed or is missing.</summary>
    public const string CredentialPluginFailedCode = "cluster.credential-plugin-failed";

    /// <summary>The code given when the cluster did not answer within the limit.</summary>
    public const string TimedOutCode = "cluster.timed-out";

    /// <summary>The code given when the kubeconfig cannot be read.</summary>
    public const string UnreadableKubeconfigCode = "cluster.unreadable-kubeconfig";

    /// <summary>The error of a context the kubeconfig does not declare.</summary>
    /// <param name="context">The context asked for.</param>
    /// <returns>The error.</returns>
    public static Error UnknownContext(string context)
    {
        // The name goes both into the message and into Subjects, so a null is refused here rather
        // than built into the error.
        ArgumentNullException.ThrowIfNull(context);
        // Subjects carries the bare context name, so a caller can tie the error to that context
        // without reading the message.
        return new Error { Code = UnknownContextCode, Message = $"The kubeconfig declares no context named '{context}'.", Subjects = [context] };
    }

    /// <summary>The error of a context that names what the kubeconfig does not declare.</summary>
    /// <param name="context">The context asked for.</param>
    /// <returns>The error.</returns>
    public static Error IncompleteContext(string context)
    {
        // As with UnknownContext, null is refused before it is interpolated into the message and
        // the subjects.
        ArgumentNullException.ThrowIfNull(context);
        return new Error { Code = IncompleteContextCode, Message = $"The context '{context}' names a cluster or a user the kubeconfig does not declare.", Subjects = [context] };
    }

    /// <summary>The error of a cluster that cannot be reached.</summary>
    /// <param name="message">What the tool said.</param>
    /// <returns>The error.</returns>
    public static Error Unreachable(string message) => Of(UnreachableCode, message);

    /// <summary>The error of a cluster that refused the credential.</summary>
    /// <param name="message">What the tool said.</param>
    /// <returns>The error.</returns>
    public static Error CredentialRefused(string message) => Of(CredentialRefusedCode, message);

    /// <summary>The error of a credential plugin that failed or is missing.</summary>
    /// <param name="message">What the tool said.</param>
    /// <returns>The error.</returns>
    public static Error CredentialPluginFailed(string message) => Of(CredentialPluginFailedCode, message);

    /// <summary>The error of a kubeconfig that cannot be read.</summary>
    /// <param name="message">What the tool said.</param>
    /// <returns>The error.</returns>
    public static Error UnreadableKubeconfig(string message) => Of(UnreadableKubeconfigCode, message);

    /// <summary>The error of a cluster that did not answer in time.</summary>
    /// <param name="limit">The limit it was given.</param>
    /// <returns>The error.</returns>
    public static Error TimedOut(TimeSpan limit) => Of(TimedOutCode, string.Create(CultureInfo.InvariantCulture, $"The cluster did not answer within {limit.TotalSeconds:0} seconds."));

    /// <summary>
    /// Errors built here carry no subject, only the code and the tool's own words, because the
    /// tool's output names no single value to point at.
    /// </summary>
    private static Error Of(string code, string message)
    {
        // Only the message is checked: every code passed in is one of this class's constants.
        ArgumentNullException.ThrowIfNull(message);
        // The message is passed through as given, so what the person sees is the tool's text, not
        // a sentence written here.
        return new Error { Code = code, Message = message };
    }
}
