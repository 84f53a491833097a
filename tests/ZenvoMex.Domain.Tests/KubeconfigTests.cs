/*
 * Tests the app's kubeconfig file list and the checks a new context passes before it is written.
 * The file list drops repeats, and a move that changes nothing returns the same object. A new
 * context is checked against the contexts, clusters and users each known file declares. Cluster
 * initials and colours, and reading an Azure CLI sign-in from an exec command, are covered too.
 */
using ZenvoMex.Domain.Clusters;
using ZenvoMex.Domain.Settings;

namespace ZenvoMex.Domain.Tests;

public sealed class KubeconfigTests
{
    /// <summary>
    /// The one known file declares context prod, cluster east and user admin; every check below
    /// compares names against these.
    /// </summary>
    static readonly KubeconfigDeclarations Home = new() { Path = "/home/config", Contexts = ["prod"], Clusters = ["east"], Users = ["admin"] };

    static NewContext Context(string name, string cluster = "east", string user = "admin") =>
        new() { Name = name, Cluster = cluster, User = user, File = "/home/config" };

    [Fact]
    public void Kubeconfig_files_and_new_contexts_are_checked_before_they_are_written()
    {
        // The repeated "a" is dropped and the first one keeps its place.
        var files = new AppKubeconfig { Source = AppKubeconfigSource.Files, Files = ["a", "b", "a"] };
        Assert.Equal(["a", "b"], files.Files);
        Assert.Equal(["b", "a"], files.MovingDown("a").Files);
        // "a" is already first, so moving it up returns the same object.
        Assert.Same(files, files.MovingUp("a"));
        Assert.True(AppKubeconfig.Default.IsComplete);
        // A Files source with no files left is not complete.
        Assert.False(files.Removing("a").Removing("b").IsComplete);

        // The padded name " dev " passes.
        Assert.True(Context(" dev ").CheckAgainst([Home]).IsSuccess);
        Assert.Equal(ContextEditErrors.DuplicateNameCode, Context("prod").CheckAgainst([Home]).Error!.Code);
        Assert.Equal(ContextEditErrors.UnknownFileCode, (Context("dev") with { File = "/other" }).CheckAgainst([Home]).Error!.Code);
        // A new cluster named west with an http server is refused with the server code.
        Assert.Equal(ContextEditErrors.InvalidServerCode,
            (Context("dev", "west") with { NewCluster = new NewCluster { Server = "http://west" } }).CheckAgainst([Home]).Error!.Code);
        Assert.Equal(ContextEditErrors.UnknownUserCode, Context("dev", user: "nobody").CheckAgainst([Home]).Error!.Code);

        // From the last segment after "/" or ":", "prod-east" gives PE and "dev" gives DE.
        Assert.Equal(("PE", "DE"), (ClusterIdentity.InitialsOf("team/prod-east"), ClusterIdentity.InitialsOf("arn:aws:dev")));
        Assert.Equal(IdentityColour.Olive, ClusterIdentity.ColourOf("prod"));
        // The program path ends in ".EXE" in upper case and is still recognised; the server id is
        // the value after --server-id.
        Assert.Equal("app-id", AzureCliSignIn.Of("/usr/bin/kubelogin.EXE", ["get-token", "--login=azurecli", "--server-id", "app-id"], new Dictionary<string, string>())?.ServerId);
        // An AAD_LOGIN_METHOD of devicecode means no Azure CLI sign-in, so nothing is returned.
        Assert.Null(AzureCliSignIn.Of("kubelogin", ["--server-id", "app-id"], new Dictionary<string, string> { ["AAD_LOGIN_METHOD"] = "devicecode" }));
    }
}

