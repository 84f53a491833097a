using k8s;
using k8s.KubeConfigModels;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Domain.Clusters;
using ZenvoMex.Domain.Settings;
using Jalronor.Sdk.Desktop.Settings;

namespace ZenvoMex.Infrastructure.Kubernetes;

// The Kubernetes client reads kubeconfig from KUBECONFIG, or ~/.kube/config when that is empty. The files
// chosen in the preferences replace that search rather than adding to it: with a file list chosen, the
// variable is not looked at, and otherwise the chosen files are never opened.
/// <summary>
///     Finds and reads the kubeconfig files: those the settings name when their source is a file list,
///     otherwise those the KUBECONFIG variable lists, or the home default when it lists none. Files are
///     read through <see cref="KubernetesClientConfiguration" /> and merged into one list of contexts.
/// </summary>
internal sealed class Kubeconfig
    : IKubeconfig
{
    private const string TheVariable = "KUBECONFIG";

    private readonly Func<string, string> _variable;
    private readonly Func<AppKubeconfig> _chosen;
    private Task<ReadAtStartup>? _atStartup;

    public Kubeconfig(DesktopSettingsSectionState<AppKubeconfig> settings) :
        this(Environment.GetEnvironmentVariable, Chosen(settings))
    {
    }

    // Uses the settings' own default in place of the stored preferences.
    internal Kubeconfig(Func<string, string> variable) : this(variable, () => AppKubeconfig.Default)
    {
    }

    internal Kubeconfig(Func<string, string> variable, Func<AppKubeconfig> chosen)
    {
        ArgumentNullException.ThrowIfNull(variable);
        ArgumentNullException.ThrowIfNull(chosen);

        _variable = variable;
        _chosen = chosen;
    }

    public IReadOnlyList<string> EnvironmentPaths()
    {
        return FromTheEnvironment();
    }

    public bool Exists(string path)
    {
        return !string.IsNullOrWhiteSpace(path) && File.Exists(Resolved(path));
    }

    public Task<KubeconfigReading> ReadAsync(CancellationToken cancellationToken)
    {
        // The file reads run on the thread pool so a caller on the UI thread does not wait on disk
        // I/O; the token only stops the task if it is cancelled before it starts.
        return Task.Run(() => ReadOnceFromTheStartupAsync(cancellationToken), cancellationToken);
    }

    // Starts reading the files the preferences point at now and keeps the task, with the files it read,
    // for the first later reader to take.
    internal Task ReadAtStartupAsync(CancellationToken cancellationToken)
    {
        var searched = Task.Run(async () =>
        {
            var files = Searched();

            return new ReadAtStartup(files, await ReadTheFilesAsync(files, cancellationToken));
        }, cancellationToken);

        // Stored with a volatile write because ReadOnceFromTheStartupAsync takes it from the field
        // on another thread.
        Volatile.Write(ref _atStartup, searched);

        return searched;
    }

    private async Task<KubeconfigReading> ReadOnceFromTheStartupAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Taking the task out of the field means two concurrent readers never both receive the
        // startup reading; the one that loses the race gets null and reads the files itself.
        var pending = Interlocked.Exchange(ref _atStartup, null);

        if (pending is null)
        {
            return await ReadTheFilesAsync(Searched(), cancellationToken);
        }

        // Only one reader takes the startup reading; it is handed back only if the files searched now are
        // the ones it was read from.
        await ((Task)pending).WaitAsync(cancellationToken).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);

        // A wait that was cancelled puts the startup task back for the next reader.
        if (!pending.IsCompleted)
        {
            // CompareExchange against null puts the task back only if no newer startup reading has
            // been stored meanwhile, so a later ReadAtStartupAsync is never overwritten.
            Interlocked.CompareExchange(ref _atStartup, pending, null);

            throw new OperationCanceledException(cancellationToken);
        }

        var searched = Searched();

        // A startup reading that faulted or was cancelled is not handed back; the files are read
        // again so the caller sees this read's own outcome.
        if (pending.IsCompletedSuccessfully)
        {
            var startup = await pending;

            // The preferences or KUBECONFIG may have changed since launch; the startup reading is
            // reused only when the same paths, in the same order, are searched now.
            if (startup.From.SequenceEqual(searched, StringComparer.Ordinal))
            {
                return startup.Reading;
            }
        }

        return await ReadTheFilesAsync(searched, cancellationToken);
    }

    public Task<AzureCliSignIn?> AzureCliSignInAsync(string context, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(context);

        return Task.Run(async () =>
        {
            var merged = await MergedAsync(cancellationToken);
            // A context that is not declared, or that names no user, leaves user null; no user
            // then matches it, so the result is null rather than an exception.
            var user = merged.Contexts?.FirstOrDefault(declared =>
                    string.Equals(declared.Name, context, StringComparison.Ordinal))
                ?.ContextDetails
                ?.User;

            var declaration = merged.Users?.FirstOrDefault(declared =>
                    string.Equals(declared.Name, user, StringComparison.Ordinal))
                ?.UserCredentials
                ?.ExternalExecution;

            // Any exec declaration is returned, whatever command it runs; AzureCliSignIn.Of
            // receives it as it stands.
            return declaration is null
                ? null
                : AzureCliSignIn.Of(declaration.Command, [.. declaration.Arguments ?? []],
                    EnvironmentOf(declaration.EnvironmentVariables));
        }, cancellationToken);
    }

    // Turns the exec declaration's name/value pairs into one map; the first of a repeated name wins.
    private static Dictionary<string, string> EnvironmentOf(IEnumerable<IDictionary<string, string>>? variables)
    {
        var environment = new Dictionary<string, string>(StringComparer.Ordinal);

        foreach (var variable in variables ?? [])
        {
            if (variable.TryGetValue("name", out var name) && !string.IsNullOrEmpty(name))
            {
                // A pair with no value, or with a null value, still sets the variable, as an empty
                // string.
                environment.TryAdd(name, variable.TryGetValue("value", out var value) ? value ?? string.Empty : string.Empty);
            }
        }

        return environment;
    }

    // The first current context found plus the union of the clusters, users and contexts across the files;
    // earlier files win a name that is repeated, and no files give an empty configuration.
    internal async Task<K8SConfiguration> MergedAsync(CancellationToken cancellationToken)
    {
        var files = new List<K8SConfiguration>();

        foreach (var file in Files())
        {
            // Reads each file on every call, so a file edited since the last call is seen here; an
            // unreadable file throws rather than being skipped.
            var text = await File.ReadAllTextAsync(file.FullName, cancellationToken);

            // A blank file is skipped here, as in ReadTheFilesAsync, so an empty kubeconfig does
            // not fail deserialization.
            if (string.IsNullOrWhiteSpace(text))
            {
                continue;
            }

            var configuration = KubernetesYaml.Deserialize<K8SConfiguration>(text);
            configuration.FileName = file.FullName;
            files.Add(configuration);
        }

        var merged = new K8SConfiguration { ApiVersion = "v1", Kind = "Config" };
        // The current context comes from the first file that sets one, so an empty value in an
        // earlier file does not hide a later file's choice.
        merged.CurrentContext = files.Select(file => file.CurrentContext).FirstOrDefault(name => !string.IsNullOrEmpty(name));

        var clusters = new List<Cluster>();
        clusters.AddRange(files.SelectMany(file => file.Clusters ?? []).DistinctBy(cluster => cluster.Name, StringComparer.Ordinal));
        merged.Clusters = new List<Cluster>(clusters);

        var users = new List<User>();
        users.AddRange(files.SelectMany(file => file.Users ?? []).DistinctBy(user => user.Name, StringComparer.Ordinal));
        merged.Users = new List<User>(users);

        var contexts = new List<Context>();
        contexts.AddRange(files.SelectMany(file => file.Contexts ?? [])
            .DistinctBy(context => context.Name, StringComparer.Ordinal));
        merged.Contexts = new List<Context>(contexts);

        return merged;
    }

    // Reads every file it is given that exists now; empty files are skipped, and the first file that cannot
    // be read fails the whole reading under its own path.
    private static async Task<KubeconfigReading> ReadTheFilesAsync(string[] searched, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var present = Present(searched);

        // When none of the searched files exists, the error lists every path searched, not only
        // the first.
        if (present.Length == 0)
        {
            return KubeconfigReading.Failed(KubeconfigErrors.Missing(searched));
        }

        var read = new List<K8SConfiguration>(present.Length);

        foreach (var file in present)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // The text is read first only to detect a blank file, so an empty kubeconfig
                // counts as no contexts rather than as a parse failure.
                if (string.IsNullOrWhiteSpace(await File.ReadAllTextAsync(file.FullName, cancellationToken)))
                {
                    continue;
                }

                // The boolean argument is passed as true to the client's loader.
                var configuration = await KubernetesClientConfiguration.LoadKubeConfigAsync(file, true);

                if (configuration is not null)
                {
                    read.Add(configuration);
                }
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                return KubeconfigReading.Failed(KubeconfigErrors.Unreadable(file.FullName, exception.Message));
            }
        }

        return KubeconfigReading.Read(Contexts(read));
    }

    // One entry per context rather than per cluster: two contexts may open one cluster and are two things
    // to connect to.
    private static IEnumerable<ClusterContext> Contexts(IReadOnlyList<K8SConfiguration> files)
    {
        // Clusters and users are looked up by name rather than scanned; all names compare ordinally.
        var current = files.Select(file => file.CurrentContext).FirstOrDefault(name => !string.IsNullOrEmpty(name));
        // Unnamed clusters are dropped before the dictionary is built, since ToDictionary would
        // reject a null key and a repeated one.
        var declared = files.SelectMany(file => file.Clusters ?? []).Where(cluster => !string.IsNullOrEmpty(cluster.Name))
            .DistinctBy(cluster => cluster.Name, StringComparer.Ordinal)
            .ToDictionary(cluster => cluster.Name, StringComparer.Ordinal);

        var users = files.SelectMany(file => file.Users ?? [])
            .Select(user => user.Name)
            .Where(name => !string.IsNullOrEmpty(name))
            .ToHashSet(StringComparer.Ordinal);

        foreach (var context in files.SelectMany(file => file.Contexts ?? []).Where(context => !string.IsNullOrEmpty(context.Name))
                     .DistinctBy(context => context.Name, StringComparer.Ordinal))
        {
            var details = context.ContextDetails;
            var cluster = details?.Cluster ?? string.Empty;
            var user = details?.User ?? string.Empty;
            // A context with no cluster looks up the empty name, which is never a key, so it is
            // reported as missing a cluster with an empty name.
            var declaration = declared.GetValueOrDefault(cluster);

            yield return new ClusterContext
            {
                Name = context.Name,
                Cluster = cluster,
                // Only a declaration that exists and names a server is an endpoint to show.
                Server = string.IsNullOrEmpty(declaration?.ClusterEndpoint?.Server) ? null : declared[cluster].ClusterEndpoint!.Server,
                User = user,
                Namespace = string.IsNullOrEmpty(context.ContextDetails?.Namespace) ? null : context.ContextDetails.Namespace,
                IsCurrent = string.Equals(context.Name, current, StringComparison.Ordinal),
                // A context whose cluster is not declared misses that cluster; otherwise one that names a
                // user who is not declared misses the user.
                Missing = declared.TryGetValue(cluster, out _)
                    ? user.Length > 0 && !users.Contains(user)
                        ? new MissingReference { Kind = MissingReferenceKind.User, Name = user }
                        : null
                    : new MissingReference { Kind = MissingReferenceKind.Cluster, Name = cluster }
            };
        }
    }

    internal FileInfo[] Files()
    {
        return Present(Searched());
    }

    internal string FileToCreate()
    {
        // The first file searched, or the home default when there is none.
        return Searched().FirstOrDefault() ?? Path.Combine(Home(), ".kube", "config");
    }

    private static FileInfo[] Present(IEnumerable<string> searched)
    {
        return [.. searched.Where(File.Exists).Select(path => new FileInfo(path))];
    }

    // Asks the section for its current value each time the choice is needed.
    private static Func<AppKubeconfig> Chosen(DesktopSettingsSectionState<AppKubeconfig> settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        return () => settings.Current;
    }

    // A chosen file list replaces the environment's search; otherwise the environment decides.
    private string[] Searched()
    {
        var chosen = _chosen();

        // A null choice falls back to the environment, the same as a non-file source.
        return chosen is not null && chosen.Source == AppKubeconfigSource.Files
            ? [.. chosen.Files.Select(Resolved).Distinct(StringComparer.Ordinal)]
            : FromTheEnvironment();
    }

    private string Resolved(string path)
    {
        var trimmed = path.Trim();

        if (trimmed == "~")
        {
            return Home();
        }

        // Only a leading "~" followed by a separator means home; "~user" forms are left as
        // relative paths.
        if (trimmed.StartsWith("~/", StringComparison.Ordinal) || trimmed.StartsWith($"~{Path.DirectorySeparatorChar}", StringComparison.Ordinal))
        {
            // For example, "~/.kube/dev" with home "/home/a" becomes "/home/a/.kube/dev".
            return Path.GetFullPath(Path.Combine(Home(), trimmed[2..]));
        }

        return Path.GetFullPath(trimmed);
    }

    // Resolves the files the way KUBECONFIG and $HOME/.kube/config would be in a shell: the paths in the
    // variable, separated by the platform's path separator, or the home default when it lists none.
    private string[] FromTheEnvironment()
    {
        // Each entry is made a full path before repeats are dropped, so two spellings of one file count once.
        var searched = (_variable(TheVariable) ?? string.Empty)
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(Path.GetFullPath)
            .Distinct(StringComparer.Ordinal)
            .ToArray();

        // An unset variable, or one that holds only separators and spaces, falls back to
        // $HOME/.kube/config.
        return searched.Length == 0 ? [Path.Combine(Home(), ".kube", "config")] : searched;
    }

    private string Home()
    {
        // HOME is tried before USERPROFILE, both read through the same lookup as KUBECONFIG, so a
        // substituted lookup also controls where home is.
        return new[] { _variable("HOME"), _variable("USERPROFILE") }.FirstOrDefault(home => !string.IsNullOrEmpty(home))
               ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
    }

    /// <summary>What <see cref="ReadAtStartupAsync" /> left behind, with the files it was read from.</summary>
    private sealed record ReadAtStartup(string[] From, KubeconfigReading Reading);
}
