/*
 * Checks the Azure sign-in for a kubeconfig context whose user gets its token from kubelogin with
 * the Azure CLI. Each test writes a kubeconfig into its own temporary folder and rewrites PATH,
 * SHELL, KUBECONFIG and AZURE_CONFIG_DIR for the whole process before it builds TheProgram, so the
 * environment must be set first and the program created after it. The instance records those four
 * variables when it is built, and Dispose writes them back and deletes the folder, because
 * environment variables are process-wide and the other tests in the collection run in the same
 * process.
 */
using System.Reflection;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Gateway.Tests;

/// <summary>
/// A context whose kubeconfig user signs in through kubelogin with the Azure CLI (stubs/az first on
/// the PATH), pointing at the Kubernetes API stand-in.
/// </summary>
[Collection(nameof(TheCluster))]
public sealed class AzureSignInTests(TheCluster cluster) : IDisposable
{
    private const string Context = "aks";

    /// <summary>
    /// Only these variables are recorded and restored, so any variable a test changes has to be
    /// listed here too.
    /// </summary>
    private static readonly string[] TheVariables = ["PATH", "SHELL", "KUBECONFIG", "AZURE_CONFIG_DIR"];

    /// <summary>
    /// Read when the instance is built, before a test touches the environment; a variable that was
    /// unset is kept as null, and writing null back in Dispose removes it again.
    /// </summary>
    private readonly Dictionary<string, string?> _before = TheVariables.ToDictionary(name => name, Environment.GetEnvironmentVariable);
    /// <summary>
    /// Holds both the kubeconfig and, through AZURE_CONFIG_DIR, the az configuration, so the
    /// sign-in is written under this folder and deleted with it.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("azure-sign-in-").FullName;

    [Fact]
    public async Task OpeningTheContextAsksForTheAzureSignInAndOpensAfterIt()
    {
        // The folder named by the AzStandIn metadata goes ahead of the recorded PATH, so its
        // commands are found before any command of the same name further along.
        UseTheStandIns(Path.Combine(_folder, "config"), StandIns() + Path.PathSeparator + _before["PATH"]);
        await using var program = new TheProgram();

        // Before any sign-in, connecting is refused with the code AzureSignInNeeded instead of
        // reaching the server.
        var before = await program.Dispatcher.SendAsync(new ConnectToCluster { Context = Context });
        Assert.Equal("AzureSignInNeeded", before.Refusal?.Code);

        var signIn = await program.Dispatcher.SendAsync(new SignInToAzure { Context = Context });
        Assert.Equal(AzureSignInOutcome.SignedIn, signIn.Outcome);

        // The same context is connected again after the sign-in; if it is refused, the refusal
        // detail becomes the assertion's message.
        var after = await program.Dispatcher.SendAsync(new ConnectToCluster { Context = Context });
        Assert.True(after.IsReached, after.Refusal?.Detail);
        // The trailing slash is trimmed so a server written as an address ending in a slash still
        // equals cluster.Address.
        Assert.Equal(cluster.Address, after.Reached!.Server.TrimEnd('/'));
    }

    [Fact]
    public async Task WithoutTheAzureCliOnThePathTheSignInIsRefusedSayingSo()
    {
        // The PATH is only the test folder, which holds just the kubeconfig, so no az can be
        // found.
        UseTheStandIns(Path.Combine(_folder, "config"), _folder);
        await using var program = new TheProgram();

        var signIn = await program.Dispatcher.SendAsync(new SignInToAzure { Context = Context });

        Assert.Equal(AzureSignInOutcome.Refused, signIn.Outcome);
        // The refusal detail names the missing command in parentheses.
        Assert.Contains("(az)", signIn.Refusal?.Detail);
    }

    public void Dispose()
    {
        // Writing null back for a variable that was unset removes it, so the environment ends as
        // it was before the test.
        foreach (var (name, value) in _before) Environment.SetEnvironmentVariable(name, value);
        Directory.Delete(_folder, recursive: true);
    }

    /// <summary>
    /// Single throws when the assembly carries no AzStandIn entry or more than one.
    /// </summary>
    private static string StandIns() =>
        typeof(AzureSignInTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(each => each.Key == "AzStandIn").Value!;

    /// <summary>
    /// Writes the context's kubeconfig and makes <paramref name="path"/> the PATH; no login
    /// shell is named, so the program keeps that PATH, and az keeps its sign-in in the test's folder.
    /// </summary>
    private void UseTheStandIns(string kubeconfig, string path)
    {
        // One cluster at the cluster's address, one user whose exec plugin runs kubelogin
        // get-token with the azurecli login, and the context named by Context tying the two
        // together as the current context; the cluster entry is literally named aks, the same
        // value as Context.
        File.WriteAllText(kubeconfig, $"""
            apiVersion: v1
            kind: Config
            clusters:
            - name: aks
              cluster:
                server: {cluster.Address}
            users:
            - name: aks-user
              user:
                exec:
                  apiVersion: client.authentication.k8s.io/v1beta1
                  command: kubelogin
                  args: [get-token, --login, azurecli, --server-id, 6dae42f8-4368-4678-94ff-3960e28e3630]
            contexts:
            - name: {Context}
              context:
                cluster: aks
                user: aks-user
            current-context: {Context}

            """);
        Environment.SetEnvironmentVariable("KUBECONFIG", kubeconfig);
        Environment.SetEnvironmentVariable("PATH", path);
        Environment.SetEnvironmentVariable("SHELL", null);
        Environment.SetEnvironmentVariable("AZURE_CONFIG_DIR", Path.Combine(_folder, "azure"));
    }
}
