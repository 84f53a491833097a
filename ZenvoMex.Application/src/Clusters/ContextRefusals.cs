/*
 * Turns a domain error raised while changing a context into the contract's refusal, choosing its
 * kind from the error's code and carrying over the message and one subject.
 */
using Jalronor.Sdk.Domain;
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// Names a kubeconfig's refusal to change a context by what that refusal is, the subject
/// the domain named, and the message it carries.
/// </summary>
internal static class ContextRefusals
{
    /// <summary>
    /// Throws InvalidOperationException for any code not listed below, so each new error code a
    /// context change can raise needs its own arm here.
    /// </summary>
    public static ContextRefusal Of(Error error)
    {
        var refusal = new ContextRefusal();

        // Codes are matched exactly and case-sensitively, and two of them come from the cluster
        // and kubeconfig families rather than the context one.
        refusal.Kind = error.Code switch
        {
            "cluster.unknown-context" => ContextRefusalKind.UnknownContext,
            "kubeconfig.unreadable" => ContextRefusalKind.UnreadableFile,
            "context.empty-name" => ContextRefusalKind.EmptyName,
            "context.duplicate-name" => ContextRefusalKind.DuplicateName,
            "context.unknown-cluster" => ContextRefusalKind.UnknownCluster,
            "context.unknown-user" => ContextRefusalKind.UnknownUser,
            "context.unwritable" => ContextRefusalKind.UnwritableFile,
            "context.unknown-file" => ContextRefusalKind.UnknownFile,
            "context.empty-cluster-name" => ContextRefusalKind.EmptyClusterName,
            "context.duplicate-cluster" => ContextRefusalKind.DuplicateCluster,
            "context.invalid-server" => ContextRefusalKind.InvalidServer,
            "context.unreadable-authority" => ContextRefusalKind.UnreadableAuthority,
            "context.empty-user-name" => ContextRefusalKind.EmptyUserName,
            "context.duplicate-user" => ContextRefusalKind.DuplicateUser,
            "context.empty-token" => ContextRefusalKind.EmptyToken,
            _ => throw new InvalidOperationException(
                $"A context was refused with '{error.Code}', which is no refusal of a change of a context."),
        };
        refusal.Message = error.Message;
        // When the error names several subjects only the first is kept, and Subject is null when
        // it names none.
        refusal.Subject = error.Subjects.FirstOrDefault();

        return refusal;
    }
}
