/*
 * Turns one delete command into at most one cluster deletion. It checks the requested propagation
 * and grace period, resolves the kind through the cluster's kinds, calls the gateway, and maps the
 * gateway's error into a ResourceDeletion. A failed check returns a refusal instead of throwing,
 * so callers read every outcome from the result, and a not-found answer counts as success.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Domain;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;
using DeletionPropagation = ZenvoMex.Domain.Resources.DeletionPropagation;

namespace ZenvoMex.Application.Resources;

/// <summary>Deletes one object, and reports whether the cluster still held it.</summary>
internal sealed class DeleteResourceHandler : ICommandHandler<DeleteResource, ResourceDeletion>
{
    private readonly IClusterGateway gateway;
    private readonly ClusterKinds kinds;

    public DeleteResourceHandler(IClusterGateway gateway, ClusterKinds kinds)
    {
        this.gateway = gateway;
        this.kinds = kinds;
    }

    public async Task<ResourceDeletion> HandleAsync(
        DeleteResource command,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // PropagationOf gives null for any value other than the three known ones, such as an enum
        // cast from an undefined integer, and that becomes an InvalidOptions refusal.
        if (PropagationOf(command.Propagation) is not { } propagation)
        {
            return Refused(
                ResourceDeleteRefusalKind.InvalidOptions,
                $"Telnerix deletes with a propagation of Background, Foreground or Orphan, and was asked for {command.Propagation}.");
        }

        // A null from DeletionOptions.Of is treated here as a rejected grace period, which the
        // message below reports.
        var options = DeletionOptions.Of(propagation, command.GracePeriodSeconds);

        if (options is null)
        {
            return Refused(
                ResourceDeleteRefusalKind.InvalidOptions,
                $"Telnerix deletes with a grace period of none or more seconds, and was asked for {command.GracePeriodSeconds}.");
        }

        var kind = await this.kinds.FindAsync(command.Context, command.Kind, cancellationToken);

        if (kind is null)
        {
            return Refused(ResourceDeleteRefusalKind.UnknownKind, $"Telnerix deletes no kind named '{command.Kind}'.");
        }

        // The namespace goes to the gateway only for namespaced kinds; for cluster-wide kinds any
        // namespace the command carries is replaced by null.
        var deleted = await this.gateway.DeleteAsync(
            command.Context,
            kind.Type,
            kind.IsNamespaced ? command.Namespace : null,
            command.Name,
            options,
            cancellationToken);

        // The arms are tried in order: not-found, then forbidden, then any other error, which is
        // reported as UnknownKind with the gateway's message. A null error means the delete
        // succeeded.
        return deleted.Error switch
        {
            // Deleting what's already gone is not a failure.
            { Code: "resource.not-found" } => new ResourceDeletion { AlreadyGone = true },
            { Code: "resource.forbidden" } error => Refused(ResourceDeleteRefusalKind.Forbidden, error.Message),
            { } error => Refused(ResourceDeleteRefusalKind.UnknownKind, error.Message),
            _ => new ResourceDeletion()
        };
    }

    /// <summary>
    /// Maps the contract enum onto the domain enum aliased above, and gives null for anything
    /// unrecognised.
    /// </summary>
    private static DeletionPropagation? PropagationOf(Contracts.Resources.DeletionPropagation propagation) =>
        propagation switch
        {
            Contracts.Resources.DeletionPropagation.Background => DeletionPropagation.Background,
            Contracts.Resources.DeletionPropagation.Foreground => DeletionPropagation.Foreground,
            Contracts.Resources.DeletionPropagation.Orphan => DeletionPropagation.Orphan,
            _ => null
        };

    /// <summary>
    /// A refusal carries a kind and a message; AlreadyGone is left at its default.
    /// </summary>
    private static ResourceDeletion Refused(ResourceDeleteRefusalKind kind, string message) =>
        new() { Refusal = new ResourceDeleteRefusal { Kind = kind, Message = message } };
}
