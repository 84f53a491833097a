/*
 * Connects to the shared test cluster and checks what is read from it: the server address, version
 * and platform, the namespace list in order, and the namespace the context starts in. It then
 * tests a context draft that is not saved, once with a known user and once with a wrong token.
 */
using Jalronor.Sdk.Desktop.Connections;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Gateway.Tests;

[Collection(nameof(TheCluster))]
public sealed class ClusterTests(TheCluster cluster)
{
    [Fact]
    public async Task OpeningTheContextReadsTheServerAndItsNamespacesAndStartsInTheContextsNamespace()
    {
        await using var program = await TheProgram.ConnectedAsync();

        var connection = program.Connection;
        // The trailing slash is trimmed so the server URL compares equal to cluster.Address.
        Assert.Equal((cluster.Address, "v1.31.0", "linux/amd64"), (connection.Server.TrimEnd('/'), connection.Version, connection.Platform));
        Assert.Equal(["default", "kube-system", "monitoring", "shop"], connection.Namespaces);
        Assert.Equal("shop", connection.InitialNamespace);
    }

    [Fact]
    public async Task TestingANewContextReachesTheServerWithAKnownUserAndIsRefusedWithAWrongToken()
    {
        await using var program = new TheProgram();
        // The draft points at the cluster and user both named TheCluster.Context in the kubeconfig
        // that KUBECONFIG names.
        var draft = new ContextDraft { Name = "tested", Cluster = TheCluster.Context, User = TheCluster.Context, File = Environment.GetEnvironmentVariable("KUBECONFIG")! };

        Assert.Equal("v1.31.0", (await program.Dispatcher.QueryAsync(new TestNewContext { Context = draft })).Version);
        // The with expression keeps the draft's name, cluster and file and changes only the user
        // and the token, so the refusal can only come from the credentials.
        var refused = await program.Dispatcher.QueryAsync(new TestNewContext { Context = draft with { User = "tester", Token = "wrong" } });
        Assert.Equal(ConnectionRefusalReason.SecretRejected, refused.Connection?.Reason);
    }
}
