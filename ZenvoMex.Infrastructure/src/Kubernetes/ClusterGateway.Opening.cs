using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using k8s;
using k8s.Autorest;
using k8s.Exceptions;
using k8s.KubeConfigModels;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Domain.Clusters;
using ZenvoMex.Infrastructure.Shell;
using Jalronor.Sdk.Domain;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// The gateway's own state: one client per opened context, the kubeconfig it is built from, and
/// the helpers every call shares to tell a refusal, a lost cluster and the caller's own stop apart.
/// </summary>
internal sealed partial class ClusterGateway
{
    /// <summary>How long an opening - the credential, the version, the namespaces - may take.</summary>
    internal static readonly TimeSpan TheOpeningLimit = TimeSpan.FromSeconds(30);

    /// <summary>How long a starting pod terminal is watched for a shell that ends at once.</summary>
    private static readonly TimeSpan TheExecGrace = TimeSpan.FromSeconds(1);

    /// <summary>The sub-protocol exec and port-forward speak: the channel byte in front of every message.</summary>
    private const string TheChannels = "v4.channel.k8s.io";

    /// <summary>The name this client's writes are owned under.</summary>
    internal const string TheFieldManager = "telnerix";

    /// <summary>The credential plugin's error stream of the opening under way in this flow.</summary>
    private static readonly AsyncLocal<PluginErrors?> ThePluginErrors = new();

    private readonly Kubeconfig _kubeconfig;
    private readonly LoginShellPath _shell;
    private readonly TimeProvider _time;
    private readonly ILogger<ClusterGateway> _log;
    private readonly TimeSpan _limit = TheOpeningLimit;
    private readonly ConcurrentDictionary<string, IKubernetes> _clients = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, WatchResponses> _watchResponses = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, Lazy<ClusterPortrait>> _portraits = new(StringComparer.Ordinal);

    static ClusterGateway()
    {
        // A credential plugin's stderr is handed to whichever opening began listening in its flow.
        KubernetesClientConfiguration.ExecStdError += (_, line) => PluginErrors.Heard(line.Data);
    }

    public ClusterGateway(Kubeconfig kubeconfig, LoginShellPath shell, TimeProvider time, ILogger<ClusterGateway> log)
    {
        ArgumentNullException.ThrowIfNull(kubeconfig);
        ArgumentNullException.ThrowIfNull(shell);
        ArgumentNullException.ThrowIfNull(time);
        ArgumentNullException.ThrowIfNull(log);

        _kubeconfig = kubeconfig;
        _shell = shell;
        _time = time;
        _log = log;
    }

    /// <summary>How far a listing reads.</summary>
    public ListingLimits Listing { get; } = ListingLimits.Default;

    /// <summary>The client of an opened context, or <see langword="null"/> when it is not open.</summary>
    public IKubernetes? ClientOf(string context) =>
        _clients.TryGetValue(context, out var client) ? client : null;

    /// <summary>
    /// The kinds kept for an opened context, followed from the first time they are asked for until
    /// the context closes; <see langword="null"/> when it is not open.
    /// </summary>
    public ClusterPortrait? PortraitOf(string context)
    {
        if (ClientOf(context) is not { } client)
        {
            return null;
        }

        return _portraits.GetOrAdd(context, _ => new Lazy<ClusterPortrait>(() =>
        {
            var kept = new ClusterPortrait(client, Listing, _time, context, _log);
            kept.Follow();
            return kept;
        })).Value;
    }

    public async Task<ClusterOpening> TestAsync(NewContext context, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(context);
        await ThePathOfTheLoginShellAsync(cancellationToken);

        using var stoppage = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        stoppage.CancelAfter(_limit);
        try
        {
            // The declaration is checked against the files as they are plus what writing it down
            // would add, so a test never reuses an opening's client.
            var configuration = await MergedAsync(stoppage.Token);
            if (context.NewCluster is { } cluster)
            {
                configuration.Clusters = [.. (configuration.Clusters ?? []).Where(each => each.Name != context.Cluster), KubeconfigWriter.Declared(context.Cluster, cluster)];
            }

            if (context.DeclaresTheUser)
            {
                configuration.Users = [.. (configuration.Users ?? []).Where(each => each.Name != context.User), KubeconfigWriter.Declared(context.User, context.Token, context.ClientCertificate)];
            }

            configuration.Contexts =
            [
                .. (configuration.Contexts ?? []).Where(each => each.Name != context.Name),
                new Context { Name = context.Name, ContextDetails = new ContextDetails { Cluster = context.Cluster, User = context.User, Namespace = context.Namespace } },
            ];

            using var client = await ClientAsync(configuration, context.Name, new WatchResponses(), stoppage.Token);
            var version = await client.Version.GetCodeAsync(stoppage.Token);
            var namespaces = await NamespacesAsync(client, stoppage.Token);
            return ClusterOpening.Opened(
                new ClusterServer
                {
                    Address = client.BaseUri.OriginalString.TrimEnd('/'),
                    Version = version.GitVersion,
                    Platform = version.Platform ?? string.Empty,
                    BuildDate = DateTimeOffset.TryParse(
                        version.BuildDate, System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AssumeUniversal, out var date) ? date : null
                }, namespaces);
        }
        catch (Exception failure) when (FailureOf(failure, stoppage, cancellationToken) is { } error)
        {
            return ClusterOpening.Failed(error);
        }
    }

    public void Close(string context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // The kept kinds stop first, so nothing they run reaches a client being disposed.
        if (_portraits.TryRemove(context, out var portrait) && portrait.IsValueCreated)
        {
            portrait.Value.Dispose();
        }

        _watchResponses.TryRemove(context, out _);
        if (_clients.TryRemove(context, out var client))
        {
            client.Dispose();
        }
    }

    public void Dispose()
    {
        foreach (var context in _clients.Keys)
        {
            Close(context);
        }
    }

    /// <summary>Waits until the login shell's PATH is the process's, so credential plugins are found.</summary>
    private Task ThePathOfTheLoginShellAsync(CancellationToken cancellationToken) =>
        _shell.WhenAppliedAsync(cancellationToken);

    /// <summary>Every kubeconfig file, merged; a file that cannot be read stops the opening with what was wrong with it.</summary>
    private async Task<K8SConfiguration> MergedAsync(CancellationToken cancellationToken)
    {
        try
        {
            return await _kubeconfig.MergedAsync(cancellationToken);
        }
        catch (Exception unreadable) when (unreadable is IOException or UnauthorizedAccessException or YamlDotNet.Core.YamlException)
        {
            throw new Refusal(ClusterErrors.UnreadableKubeconfig(Innermost(unreadable).Message));
        }
    }

    /// <summary>
    /// A client for <paramref name="context"/> of <paramref name="configuration"/>, its responses
    /// passing through <paramref name="responses"/>. Not async, so the plugin errors it begins to
    /// listen for stay the caller's.
    /// </summary>
    private Task<IKubernetes> ClientAsync(K8SConfiguration configuration, string context, WatchResponses responses, CancellationToken cancellationToken)
    {
        if (configuration.Contexts?.FirstOrDefault(each => each.Name == context) is not { } declared)
        {
            throw new Refusal(ClusterErrors.UnknownContext(context));
        }

        if (declared.ContextDetails?.Cluster is not { Length: > 0 } cluster
            || configuration.Clusters?.Any(each => each.Name == cluster) != true
            || (declared.ContextDetails.User is { Length: > 0 } user && configuration.Users?.Any(each => each.Name == user) != true))
        {
            throw new Refusal(ClusterErrors.IncompleteContext(context));
        }

        ThePluginErrors.Value = PluginErrors.Begin();
        // Building the configuration runs an exec credential plugin, so it is kept off the caller's thread.
        return Task.Run<IKubernetes>(() =>
        {
            var settings = KubernetesClientConfiguration.BuildConfigFromConfigObject(configuration, context);
            return new k8s.Kubernetes(settings, responses);
        }, cancellationToken);
    }

    /// <summary>The namespaces of the cluster, or <see langword="null"/> when the credential may not list them.</summary>
    private async Task<IReadOnlyList<string>?> NamespacesAsync(IKubernetes client, CancellationToken cancellationToken)
    {
        var names = new List<string>();
        string? from = null;
        try
        {
            do
            {
                var page = await client.CoreV1.ListNamespaceAsync(continueParameter: from, limit: Listing.PageSize, cancellationToken: cancellationToken);
                names.AddRange(page.Items.Select(space => space.Metadata.Name));
                from = string.IsNullOrEmpty(page.Metadata?.ContinueProperty) ? null : page.Metadata.ContinueProperty;
            }
            while (from is not null && names.Count < Listing.Cap);
        }
        catch (HttpOperationException refused) when (refused.Response.StatusCode == HttpStatusCode.Forbidden)
        {
            return null;
        }

        return names;
    }

    /// <summary>
    /// Why an opening failed, or <see langword="null"/> when the caller stopped it - then the
    /// cancellation goes on up.
    /// </summary>
    private Error? FailureOf(Exception failure, CancellationTokenSource stoppage, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested)
        {
            return null;
        }

        if (failure is Refusal refusal)
        {
            return refusal.Error;
        }

        if (stoppage.IsCancellationRequested && failure is OperationCanceledException)
        {
            return ClusterErrors.TimedOut(_limit);
        }

        // What a credential plugin wrote is its own reason, and the best one there is.
        var written = ThePluginErrors.Value?.Written();
        var plugin = written is { Length: > 0 } ? written : null;
        return failure switch
        {
            HttpOperationException { Response.StatusCode: HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden } refused
                => ClusterErrors.CredentialRefused(plugin ?? Said(refused)),
            HttpOperationException other => ClusterErrors.Unreachable(Said(other)),
            KubeConfigException unreadable when plugin is null && !unreadable.Message.Contains("exec", StringComparison.OrdinalIgnoreCase)
                => ClusterErrors.UnreadableKubeconfig(unreadable.Message),
            KubeConfigException or KubernetesClientException => ClusterErrors.CredentialPluginFailed(plugin ?? Innermost(failure).Message),
            _ when plugin is not null => ClusterErrors.CredentialPluginFailed(plugin),
            _ => ClusterErrors.Unreachable(Innermost(failure).Message),
        };
    }

    /// <summary>What is said of a context that is not open.</summary>
    private static string NotOpen(string context) => $"The context '{context}' is not open.";

    /// <summary>What the cluster said in its refusal, or its status when it said nothing readable.</summary>
    private static string Said(HttpOperationException failure) =>
        ApiStatus.Of(failure.Response?.Content)?.Message
        ?? (failure.Response is { } response ? $"{(int)response.StatusCode} {response.StatusCode}" : failure.Message);

    /// <summary>
    /// Whether the failure is the connection going away rather than the caller stopping: a
    /// cancellation the caller asked for is never lost.
    /// </summary>
    private static bool Lost(Exception failure, CancellationToken cancellationToken) =>
        !cancellationToken.IsCancellationRequested
        && failure is HttpRequestException or IOException or SocketException or WebSocketException
            or TimeoutException or OperationCanceledException or KubernetesException or ObjectDisposedException
            or System.Security.Authentication.AuthenticationException;

    /// <summary>The exception at the bottom of the chain, whose message says what happened.</summary>
    private static Exception Innermost(Exception failure)
    {
        while (failure.InnerException is not null)
        {
            failure = failure.InnerException;
        }

        return failure;
    }

    /// <summary>The namespace of a namespaced call: the one given, else the cluster's default.</summary>
    private static string SpaceOf(string? @namespace) => string.IsNullOrEmpty(@namespace) ? "default" : @namespace;

    /// <summary>An opening stopped for a reason the gateway names itself.</summary>
    private sealed class Refusal(Error error) : Exception(error.Message)
    {
        public Error Error { get; } = error;
    }
}
