using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Connections;
using ZenvoMex.Contracts.Clusters;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Application.Clusters;

/// <summary>An answer about a connection that has not been saved: which
/// version the server runs (empty when it does not answer) and whether the
/// connection checks out.
///
/// The same ConnectionLifecycle beats a saved context, and this connects
/// through the one being typed. A connection that is only tested has nothing
/// the apiserver pod has to know — tunnel, proxy and certificate data are
/// what the dialogs offer.</summary>
public sealed record TestNewContext : IQuery<ContextTest>
{
    /// <summary>The typed connection, exactly as the dialog has it.</summary>
    public required ContextDraft Context { get; init; }
}

/// <summary>
/// Tests a typed connection without saving it. The checks that need no network run first, so a bad
/// file or missing credential never reaches the server.
/// </summary>
internal sealed class TestNewContextHandler : IQueryHandler<TestNewContext, ContextTest>
{
    private IKubeconfigWriter writer;
    private ConnectionLifecycle<KubeContext, OpenCluster> lifecycle;

    public TestNewContextHandler(IKubeconfigWriter writer, ConnectionLifecycle<KubeContext, OpenCluster> lifecycle)
    {
        this.writer = writer;
        this.lifecycle = lifecycle;
    }

    public async Task<ContextTest> HandleAsync(TestNewContext query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // One read of what is there, which is what the dialog opens on —
        // never the context's merged form, which carries what the user
        // configured with no account at all.
        var reading = await writer.ReadDeclarationsAsync(cancellationToken);
        // An unreadable kubeconfig refuses before the draft is checked or any connection is tried.
        if (reading.Outcome.Error is { } unreadable)
        {
            return new ContextTest { Refusal = ContextRefusals.Of(unreadable) };
        }

        var context = NewContexts.Of(query.Context);
        // Credentials the draft refers to must exist in the files just read. A missing one refuses
        // here, without connecting.
        if (context.CheckTheCredentialsAgainst(reading.Files).Error is { } missing)
        {
            return new ContextTest { Refusal = ContextRefusals.Of(missing) };
        }

        // The draft rides along as Unwritten, so the lifecycle connects through it while the file
        // stays unchanged.
        var attempt = await lifecycle.TestAsync(
            new KubeContext { Name = context.Name, Unwritten = context },
            new Dictionary<string, string>(),
            cancellationToken);

        // Exactly one of Connection or Version is set. Version comes only from a server that was
        // reached.
        return !attempt.IsReached
            ? new ContextTest { Connection = attempt.Refusal }
            : new ContextTest { Version = attempt.Reached.Server.Version };
    }
}
