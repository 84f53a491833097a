using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Connections;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Domain.Clusters;
using ZenvoMex.Domain.Sessions;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// Reaches one cluster and describes the connection once it is open.
/// </summary>
/// <remarks>
/// A session begins in the namespace the person who connects chose, when the cluster
/// lists it. Otherwise it begins in the context's own namespace, or in <c>default</c>
/// when the context names none.
/// </remarks>
internal sealed class ConnectToClusterHandler(
    IKubeconfig kubeconfig,
    ConnectionLifecycle<KubeContext, OpenCluster> lifecycle,
    Metrics.UsageSamplers samplers,
    Timeline.TimelineRecorders recorders,
    IAzureCli azure)
    : ICommandHandler<ConnectToCluster, ConnectionAttempt<ClusterConnection>>
{
    private const string TheDefaultNamespace = "default";

    public async Task<ConnectionAttempt<ClusterConnection>> HandleAsync(
        ConnectToCluster command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        var reading = await kubeconfig.ReadAsync(cancellationToken);
        // Names match exactly and case-sensitively; when two contexts share a name, the first
        // declared is used.
        var context = reading.Contexts.FirstOrDefault(declared => string.Equals(declared.Name, command.Context, StringComparison.Ordinal));

        if (context is null) return Refused(ClusterErrors.UnknownContext(command.Context));
        if (context.IsIncomplete) return Refused(ClusterErrors.IncompleteContext(command.Context));

        var subject = new KubeContext { Name = context.Name };

        // Closing any connection this context already has first makes a reconnect replace it
        // rather than run beside it.
        await lifecycle.CloseAsync(subject.Id, cancellationToken);

        ConnectionAttempt<OpenCluster> opening;
        if ((opening = await lifecycle.OpenAsync(subject.Id, subject, cancellationToken)).IsReached)
        {
            var cluster = opening.Reached.Server;
            var defaultNamespace = context.Namespace ?? TheDefaultNamespace;
            // When the cluster does not list its namespaces, only the default namespace counts as
            // listed, so any other chosen namespace is not kept.
            var namespaces = opening.Reached.Namespaces ?? [defaultNamespace];

            var choice = command.Namespace;
            // A namespace is kept only when the person who connects chose one and the cluster
            // lists it.
            var kept = choice is { Chosen: true }
                && (choice.Name is null || namespaces.Contains(choice.Name, StringComparer.Ordinal));

            // Every namespace (a chosen choice without a name) opens in the default one.
            var initialNamespace = kept && choice!.Name is { } chosen ? chosen : defaultNamespace;

            // The timeline starts in the namespace the session opens in, across all of them for
            // every namespace; usage sampling is per context.
            recorders.Start(context.Name, kept ? choice!.Name : initialNamespace);
            samplers.Start(context.Name);

            // Namespaces sort case-insensitively, with ordinal ties after: "dev", "Dev", "api"
            // becomes "api", "Dev", "dev".
            return ConnectionAttempt<ClusterConnection>.Opened(new ClusterConnection
            {
                Context = context.Name,
                Initials = context.Initials!,
                Colour = Enum.Parse<Jalronor.Sdk.Desktop.Projects.IdentityColor>(context.Colour.ToString()!),
                Version = cluster.Version,
                Server = cluster.Address,
                Platform = cluster.Platform,
                BuildDate = cluster.BuildDate,
                Namespaces = opening.Reached.Namespaces is null
                    ? [defaultNamespace]
                    : [.. opening.Reached.Namespaces.Order(StringComparer.OrdinalIgnoreCase).ThenBy(name => name, StringComparer.Ordinal)],
                InitialNamespace = initialNamespace,
                NamespaceKept = kept,
                NamespacesArePartial = opening.Reached.Namespaces is null,
            });
        }

        // A refused opening is renamed before it is returned, so that it can ask for an Azure
        // sign-in.
        return ConnectionAttempt<ClusterConnection>.Refused(await RefusalOfAsync(
            context.Name, opening.Refusal, cancellationToken));
    }

    /// <summary>
    /// Names the refusal for what happened, and prefers a request for a sign-in to a
    /// rejection.
    /// </summary>
    /// <remarks>
    /// A cluster an operator reached through <c>aks</c> demands a sign-in without
    /// saying so. The credential's refusal says only that a <c>kubectl</c> could not
    /// run, so the credential is asked of again, and when what it returns is one of
    /// the sign-ins below, the refusal is a request for one. A credential that is
    /// missing or broken is not asked of: a sign-in would not answer that, and the
    /// person who connects would be sent to sign in for a cluster still without its
    /// credentials.
    /// </remarks>
    private async Task<ConnectionRefusal> RefusalOfAsync(string context, ConnectionRefusal refusal,
        CancellationToken cancellationToken)
    {
        // Only a failed credential plugin is looked up for an Azure sign-in; every other refusal
        // skips the lookup.
        AzureCliSignIn? credential = refusal.Code != "CredentialPluginFailed" ? null
            : await kubeconfig.AzureCliSignInAsync(context, cancellationToken);

        // Without a sign-in, or with one that the Azure CLI still accepts, the original refusal
        // stands.
        if (credential is null || !await azure.NeedsSignInAsync(credential, cancellationToken))
            return refusal;

        // The detail is carried over, so the underlying failure stays visible.
        return ConnectionRefusal.Other("AzureSignInNeeded", refusal.Detail);
    }

    /// <summary>
    /// The contract does not name every refusal the model raises, so the named and the
    /// rejected remainder share a wrapper whose code tells them apart.
    /// </summary>
    private static ConnectionAttempt<ClusterConnection> Refused(Jalronor.Sdk.Domain.Error error)
    {
        // Every refusal raised before the connection is opened passes through here.
        return ConnectionAttempt<ClusterConnection>.Refused(ConnectionRefusals.Of(error));
    }
}
