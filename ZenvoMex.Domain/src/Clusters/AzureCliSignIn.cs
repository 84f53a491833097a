namespace ZenvoMex.Domain.Clusters;

/// <summary>
/// A sign-in to a cluster that goes through kubelogin with the Azure CLI —
/// read off the exec command of a kubeconfig user.
/// </summary>
public sealed record AzureCliSignIn
{
    private const string TheKubelogin = "kubelogin";
    private const string TheAzureCli = "azurecli";
    private const string TheLoginOfTheEnvironment = "AAD_LOGIN_METHOD";

    /// <summary>The id of the server application the token is asked for.</summary>
    public required string ServerId { get; init; }

    /// <summary>The tenant to sign in to; nothing when the command names none.</summary>
    public string? TenantId { get; init; }

    /// <summary>The scope the token is asked for.</summary>
    public string Scope => ServerId + "/.default";

    /// <summary>
    /// The sign-in an exec command asks for — nothing when the command is not
    /// kubelogin, its login is not the Azure CLI, or it names no server id.
    /// </summary>
    public static AzureCliSignIn? Of(string? command, IReadOnlyList<string> arguments,
        IReadOnlyDictionary<string, string> environment)
    {
        ArgumentNullException.ThrowIfNull(arguments);
        ArgumentNullException.ThrowIfNull(environment);
        if (!IsKubelogin(command))
        {
            return null;
        }

        // An argument wins over the environment variable. The environment is read only when no
        // --login is given.
        var login = ValueOf(arguments, "--login")
            ?? (environment.TryGetValue(TheLoginOfTheEnvironment, out var fromEnvironment) ? fromEnvironment : null);
        // Ordinal, so "AzureCLI" is not taken for the Azure CLI.
        if (!string.Equals(login, TheAzureCli, StringComparison.Ordinal))
        {
            return null;
        }

        var serverId = ValueOf(arguments, "--server-id");
        // "--server-id=" yields an empty string and is refused like a missing one.
        if (string.IsNullOrEmpty(serverId))
        {
            return null;
        }

        var tenantId = ValueOf(arguments, "--tenant-id");
        return new AzureCliSignIn
        {
            ServerId = serverId,
            TenantId = string.IsNullOrEmpty(tenantId) ? null : tenantId,
        };
    }

    /// <summary>Whether a command runs kubelogin, by whatever path.</summary>
    private static bool IsKubelogin(string? command)
    {
        if (string.IsNullOrWhiteSpace(command))
        {
            return false;
        }

        // Splits on both separators, so "/usr/local/bin/kubelogin" and "C:\tools\kubelogin.exe"
        // both end in kubelogin.
        var parts = command.Trim().Split('/', '\\');
        var name = parts[^1];
        if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
        {
            name = name[..^4];
        }

        // ".exe" is stripped ignoring case, but the name itself must match exactly, so
        // "Kubelogin.exe" is refused.
        return string.Equals(name, TheKubelogin, StringComparison.Ordinal);
    }

    /// <summary>The value an option is given, as the next argument or after '='; nothing when it is not given.</summary>
    private static string? ValueOf(IReadOnlyList<string> arguments, string option)
    {
        for (var index = 0; index < arguments.Count; index++)
        {
            var argument = arguments[index];
            if (string.Equals(argument, option, StringComparison.Ordinal))
            {
                // The first occurrence wins. An option given last, with no value after it, gives
                // nothing.
                return index + 1 < arguments.Count ? arguments[index + 1] : null;
            }

            // The "=" is part of the match, so "--server-idx" is never read as "--server-id".
            if (argument.StartsWith(option + "=", StringComparison.Ordinal))
            {
                return argument[(option.Length + 1)..];
            }
        }

        return null;
    }
}
