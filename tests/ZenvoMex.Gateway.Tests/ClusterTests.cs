namespace ZenvoMex.Gateway.Tests;

[Collection(nameof(TheCluster))]
public sealed class ClusterTests(TheCluster cluster)
{
    [Fact]
    public async Task OpeningTheContextReadsTheServerAndItsNamespacesAndStartsInTheContextsNamespace()
    {
        await using var program = await TheProgram.ConnectedAsync();

        var connection = program.Connection;
        Assert.Equal((cluster.Address, "v1.31.0", "linux/amd64"), (connection.Server.TrimEnd('/'), connection.Version, connection.Platform));
        Assert.Equal(["default", "kube-system", "monitoring", "shop"], connection.Namespaces);
        Assert.Equal("shop", connection.InitialNamespace);
    }
}
