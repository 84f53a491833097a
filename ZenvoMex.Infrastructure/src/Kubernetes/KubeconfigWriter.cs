/*
 * Reads kubeconfig files into the client's configuration model, and rewrites them from that model.
 * Lookups walk the files that _kubeconfig lists, in order, and stop with a failure at the first
 * file they cannot read. Edits, removals and additions each hand a change function to WriteAsync.
 * Under a one-slot semaphore, that path resolves links and parses the file, or starts from an
 * empty Config. It then lets the change refuse, keeps a one-time backup, and replaces the file by
 * renaming a temporary file over it. EditAsync and RemoveAsync wrap their change in Declaring, so
 * a context that has disappeared since it was found is refused.
 */
using Jalronor.Sdk.Domain;
using k8s;
using k8s.KubeConfigModels;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Domain.Clusters;
using System.Text;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// Writes contexts into the configured kubeconfig files through the Kubernetes client's model of the format: each
/// change reads a file into the model, changes the model and writes the whole document back.
/// </summary>
internal sealed class KubeconfigWriter : IKubeconfigWriter, IDisposable
{
    /// <summary>
    /// Suffix added to the resolved path to name the backup copy taken on the first write of each
    /// file.
    /// </summary>
    internal const string TheCopy = ".telnerix.bak";
    /// <summary>
    /// Owner read and write only, used for files created from nothing; on Windows it is passed
    /// along but never applied.
    /// </summary>
    const UnixFileMode TheModeOfANewFile = UnixFileMode.UserWrite | UnixFileMode.UserRead;

    readonly Kubeconfig _kubeconfig;
    /// <summary>
    /// Resolved paths already backed up by this instance; it is only touched while _writing is
    /// held, so it needs no lock of its own.
    /// </summary>
    readonly HashSet<string> _copied = new(StringComparer.Ordinal);
    /// <summary>
    /// A single slot, so WriteTheFileAsync runs for one caller at a time across every add, edit and
    /// remove.
    /// </summary>
    readonly SemaphoreSlim _writing = new(1, 1);

    public KubeconfigWriter(Kubeconfig kubeconfig)
    {
        ArgumentNullException.ThrowIfNull(kubeconfig);
        _kubeconfig = kubeconfig;
    }
    /// <returns>The file declaring <paramref name="context" /> with the context as declared — the editor edits it, so it
    /// opens on what the file holds — or a failure when the looked-up files declare no context of that name.</returns>
    public Task<ContextDeclarationReading?> FindAsync(string context, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(context);
        // The token cancels the task before it starts and is also passed into every file read.
        return Task.Run(() => FindInTheFilesAsync(context, cancellationToken), cancellationToken);
    }

    async Task<ContextDeclarationReading?> FindInTheFilesAsync(string context, CancellationToken cancellationToken)
    {
        // The first file declaring the name wins, so a same-named context in a later file is never
        // returned; an unreadable earlier file ends the search even if a later file declares the
        // context.
        foreach (var file in _kubeconfig.Files())
        {
            K8SConfiguration? configuration;
            // A blank file parses to null, and the null-conditional lookup below then moves on to
            // the next file.
            try { configuration = Parse(await File.ReadAllTextAsync(Resolved(file.FullName), cancellationToken)); }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // Cancellation propagates; any other exception, YAML errors included, becomes
                // Unreadable carrying its message.
                return ContextDeclarationReading.Failed(KubeconfigErrors.Unreadable(file.FullName, exception.Message));
            }

            // == on strings is ordinal, so names differing only in case do not match.
            var declared = configuration?.Contexts?.FirstOrDefault(declared => declared.Name == context);
            // Missing context details become empty cluster and user strings, and an empty
            // namespace becomes null, so the editor never sees a half-present value.
            if (declared != null)
                return ContextDeclarationReading.Found(new ContextDeclaration
                {
                    Context = new ContextEdit
                    {
                        Name = declared.Name,
                        Cluster = declared.ContextDetails?.Cluster ?? string.Empty,
                        User = declared.ContextDetails?.User ?? string.Empty,
                        Namespace = string.IsNullOrEmpty(declared.ContextDetails?.Namespace) ? null : declared.ContextDetails!.Namespace,
                    },
                    File = new KubeconfigDeclarations
                    {
                        Path = file.FullName,
                        Contexts = Names(configuration!.Contexts!.Select(declared => declared.Name)),
                        Clusters = Names((configuration.Clusters ?? Array.Empty<Cluster>()).Select(cluster => cluster.Name)),
                        Users = Names((configuration.Users ?? Array.Empty<User>()).Select(user => user.Name)),
                    },
                });
        }

        // Also the result when no files are configured at all.
        return ContextDeclarationReading.Failed(ClusterErrors.UnknownContext(context));
    }

    public Task<Result> EditAsync(ContextDeclaration declaration, ContextEdit edit, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(declaration);
        ArgumentNullException.ThrowIfNull(edit);
        // The name as read, not edit.Name, locates the context, which lets an edit rename it.
        var name = declaration.Context.Name;
        return WriteAsync(declaration.File.Path, Declaring(name, config =>
        {
            // Declaring has already proven Contexts non-null with a match; Edited mutates each
            // matching Context in place, so all same-named entries are edited and the list order
            // is kept.
            config.Contexts = new List<Context>(config.Contexts.Select(context => Is(context, name) ? Edited(context, edit) : context));
            // The current context follows a rename, so the file does not point at a name that no
            // longer exists.
            if (string.Equals(config.CurrentContext, name, StringComparison.Ordinal))
                config.CurrentContext = edit.Name;
        }), cancellationToken);
    }

    public Task<Result> RemoveAsync(ContextDeclaration declaration, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(declaration);
        var name = declaration.Context.Name;
        return WriteAsync(declaration.File.Path, Declaring(name, config =>
        {
            // Every context of that name is dropped; the cluster and user entries it referred to
            // stay in the file.
            config.Contexts = new List<Context>(config.Contexts.Where(context => !Is(context, name)));
            // The current context is cleared rather than moved to another context.
            if (string.Equals(config.CurrentContext, name, StringComparison.Ordinal))
                config.CurrentContext = null;
        }), cancellationToken);
    }

    public Task<KubeconfigDeclarationsReading> ReadDeclarationsAsync(CancellationToken cancellationToken)
    {
        return Task.Run(() => ReadTheDeclarationsAsync(cancellationToken), cancellationToken);
    }

    async Task<KubeconfigDeclarationsReading> ReadTheDeclarationsAsync(CancellationToken cancellationToken)
    {
        var files = _kubeconfig.Files();
        // With no files, one empty entry at the path FileToCreate gives callers a target for a
        // first addition.
        if (files.Length == 0)
            return KubeconfigDeclarationsReading.Read(new[]
            {
                new KubeconfigDeclarations { Path = _kubeconfig.FileToCreate(), Contexts = Array.Empty<string>(), Clusters = Array.Empty<string>(), Users = Array.Empty<string>() },
            });

        var read = new List<KubeconfigDeclarations>(files.Length);
        foreach (var file in files)
        {
            K8SConfiguration? configuration;
            try { configuration = Parse(await File.ReadAllTextAsync(Resolved(file.FullName), cancellationToken)); }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // A single unreadable file fails the whole reading, and declarations already
                // gathered are discarded.
                return KubeconfigDeclarationsReading.Failed(KubeconfigErrors.Unreadable(file.FullName, exception.Message));
            }

            // A blank file is still listed, with empty name arrays.
            read.Add(new KubeconfigDeclarations
            {
                Path = file.FullName,
                Contexts = Names((configuration?.Contexts ?? Array.Empty<Context>()).Select(context => context.Name)),
                Clusters = Names((configuration?.Clusters ?? Array.Empty<Cluster>()).Select(cluster => cluster.Name)),
                Users = Names((configuration?.Users ?? Array.Empty<User>()).Select(user => user.Name)),
            });
        }

        return KubeconfigDeclarationsReading.Read(read);
    }

    /// <summary>
    /// Appends the cluster, the user, and then the context — in that order, all in one planned document, so a refused
    /// duplicate leaves the file unwritten.
    /// </summary>
    public Task<Result> AddAsync(NewContext context, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(context);
        return WriteAsync(context.File, config =>
        {
            // All changes are made to an in-memory model. A refusal here, or after the cluster was
            // already appended, returns before WriteTheFileAsync writes anything. For example, a
            // duplicate user discards a cluster appended a moment earlier.
            if (config.Contexts?.Any(declared => Is(declared, context.Name)) == true)
                return ContextEditErrors.DuplicateName(context.Name);

            // Without NewCluster, context.Cluster names an existing cluster; nothing checks that
            // it is declared.
            if (context.NewCluster is { } cluster)
            {
                if (config.Clusters?.Any(declared => string.Equals(declared.Name, context.Cluster, StringComparison.Ordinal)) == true)
                    return ContextEditErrors.DuplicateCluster(context.Cluster);
                config.Clusters = new List<Cluster>(config.Clusters ?? Array.Empty<Cluster>()) { Declared(context.Cluster, cluster) };
            }

            // When the user is not declared here, context.User is only a reference and is not
            // checked.
            if (context.DeclaresTheUser)
            {
                if (config.Users?.Any(declared => string.Equals(declared.Name, context.User, StringComparison.Ordinal)) == true)
                    return ContextEditErrors.DuplicateUser(context.User);
                config.Users = new List<User>(config.Users ?? Array.Empty<User>()) { Declared(context.User, context.Token, context.ClientCertificate) };
            }

            config.Contexts = new List<Context>(config.Contexts ?? Array.Empty<Context>())
            {
                new() { Name = context.Name, ContextDetails = new ContextDetails { Cluster = context.Cluster, User = context.User, Namespace = context.Namespace } },
            };
            // Null tells WriteTheFileAsync that the change was accepted and the file should be
            // written.
            return null;
        }, cancellationToken);
    }

    public void Dispose() => _writing.Dispose();

    /// <summary>
    /// Blank or whitespace text gives null rather than a parse error; the writing path then starts
    /// from Empty.
    /// </summary>
    static K8SConfiguration? Parse(string text) =>
        string.IsNullOrWhiteSpace(text) ? null : KubernetesYaml.Deserialize<K8SConfiguration>(text, strict: false);

    /// <summary>A file the configuration names may itself be a symbolic link (NixOS-managed homes, dotfile repositories):
    /// writing a replacement in the link's place would silently sever it.</summary>
    static string Resolved(string path)
    {
        // The chain of links is followed to the final target, and a path that is not a link yields
        // null and is kept. When resolution throws a not-found error, the path as given is used,
        // so a new file is created where it was named.
        try { return new FileInfo(path).ResolveLinkTarget(returnFinalTarget: true)?.FullName ?? path; }
        catch (Exception exception) when (exception is FileNotFoundException or DirectoryNotFoundException) { return path; }
    }

    static bool Is(Context context, string name) => string.Equals(context.Name, name, StringComparison.Ordinal);

    /// <summary>
    /// Null and empty names are dropped along with ordinal duplicates; for example, "a", null, "",
    /// "a" and "b" give "a" and "b".
    /// </summary>
    static string[] Names(IEnumerable<string?> names) =>
        names.OfType<string>().Where(name => name.Length > 0).Distinct(StringComparer.Ordinal).ToArray();

    static Context Edited(Context context, ContextEdit edit)
    {
        // The existing details object is reused, so anything else it carries survives; Cluster and
        // Namespace are taken from the edit as they are, including empty values.
        var details = context.ContextDetails ?? new ContextDetails();
        details.Cluster = edit.Cluster;
        // an empty name is not a reference
        details.User = string.IsNullOrEmpty(edit.User) ? null : edit.User;
        details.Namespace = edit.Namespace;
        context.Name = edit.Name;
        context.ContextDetails = details;
        return context;
    }

    /// <summary>
    /// certificate-authority-data holds base64, so the authority text is UTF-8 encoded and then
    /// base64 encoded.
    /// </summary>
    internal static Cluster Declared(string name, NewCluster cluster) => new()
    {
        Name = name,
        ClusterEndpoint = new ClusterEndpoint
        {
            Server = cluster.Server,
            CertificateAuthorityData = cluster.CertificateAuthority is { } authority ? Convert.ToBase64String(Encoding.UTF8.GetBytes(authority)) : null,
            SkipTlsVerify = cluster.InsecureSkipTlsVerify,
        },
    };

    /// <summary>
    /// One `user` either way: an empty token and no certificate are omissions.
    /// </summary>
    internal static User Declared(string name, string token, NewClientCertificate? certificate) => new()
    {
        Name = name,
        UserCredentials = new UserCredentials
        {
            Token = string.IsNullOrEmpty(token) ? null : token,
            ClientCertificateData = certificate == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(certificate.Certificate)),
            ClientKeyData = certificate == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(certificate.Key)),
        },
    };

    /// <summary>
    /// Guards against the file changing between FindAsync and the write: a file with no contexts,
    /// or none of this name, is refused and left untouched.
    /// </summary>
    static Func<K8SConfiguration, Error?> Declaring(string context, Action<K8SConfiguration> change) => config =>
    {
        if (config.Contexts?.Any(declared => Is(declared, context)) != true)
            return ClusterErrors.UnknownContext(context);
        change(config);
        return null;
    };

    /// <summary>
    /// Every change is serialized — one write at a time — and the change itself decides whether it is refused: a
    /// refusal leaves the file as it was.
    /// </summary>
    Task<Result> WriteAsync(string path, Func<K8SConfiguration, Error?> change, CancellationToken cancellationToken)
    {
        return Task.Run(() => WriteTheFileAsync(path, change, cancellationToken), cancellationToken);
    }

    async Task<Result> WriteTheFileAsync(string path, Func<K8SConfiguration, Error?> change, CancellationToken cancellationToken)
    {
        // The wait sits outside try, so Release in finally runs only once the slot has been taken;
        // cancelling while waiting throws without releasing.
        await _writing.WaitAsync(cancellationToken);
        string? temporary = null;
        try
        {
            // Resolved under the lock, so the backup and the temporary file sit beside the real
            // file, not beside the link.
            path = Resolved(path);
            // Opening the file for writing first makes a file that cannot be written fail before anything is planned.
            byte[]? bytes = null;
            if (File.Exists(path))
            {
                // Opening a read-only or locked file throws UnauthorizedAccessException or
                // IOException, and the outer catch reports it as Unwritable.
                await using (new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                }
                // Raw bytes are kept so the backup is a byte-exact copy.
                bytes = await File.ReadAllBytesAsync(path, cancellationToken);
            }

            K8SConfiguration config;
            // A YAML syntax error becomes Unreadable; a blank file starts from Empty just as a
            // missing one does.
            try { config = bytes == null ? Empty() : Parse(Encoding.UTF8.GetString(bytes)) ?? Empty(); }
            catch (YamlDotNet.Core.YamlException exception)
            {
                return Result.Failure(KubeconfigErrors.Unreadable(path, exception.Message));
            }

            // The change mutates config in place and returns null to accept it or an error to
            // refuse it.
            var refusal = change(config);
            if (refusal is not null)
                return Result.Failure(refusal);

            // A new file gets owner-only access; an existing file keeps its own mode outside
            // Windows.
            var mode = TheModeOfANewFile;
            if (bytes is null)
            {
                // Only a new file needs its folder created.
                CreateTheFolderOf(path);
            }
            else
            {
                // The file is about to be replaced by a rename: a copy carrying its bytes and its mode is taken the
                // first time a file is written through this process.
                if (!OperatingSystem.IsWindows())
                    mode = File.GetUnixFileMode(path);
                // The backup is taken once per resolved path for each instance, so later writes
                // never overwrite it and it holds the state before the first change. If writing
                // the backup fails, the path is not recorded and the copy is tried again next
                // time.
                if (!_copied.Contains(path))
                {
                    await WriteFileAsync(path + TheCopy, bytes, mode, cancellationToken);
                    _copied.Add(path);
                }
            }

            // Beside the file, then moved over it.
            temporary = Path.Combine(Path.GetDirectoryName(path)!,
                $".{Path.GetFileName(path)}.telnerix-{Guid.NewGuid():N}.tmp");
            // The whole document is serialized from the model, so anything the model does not
            // carry, such as YAML comments, is not written back.
            await WriteFileAsync(temporary, Encoding.UTF8.GetBytes(KubernetesYaml.Serialize(config)), mode, cancellationToken);
            // A rename within the same folder replaces the file in one step, so readers see either
            // the old document or the new one in full.
            File.Move(temporary, path, overwrite: true);
            // Cleared once moved, so finally does not delete the file that now stands at path.
            temporary = null;
            return Result.Success();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Reports the resolved path, which may differ from the path the caller passed.
            return Result.Failure(ContextEditErrors.Unwritable(path, exception.Message));
        }
        finally
        {
            // Removes a temporary file left behind by a failed or cancelled write; on a refusal it
            // is still null.
            if (temporary != null)
                File.Delete(temporary);
            _writing.Release();
        }
    }

    /// <summary>
    /// Minimal valid Config document, with empty lists, for a missing or blank file.
    /// </summary>
    static K8SConfiguration Empty() => new()
    {
        ApiVersion = "v1",
        Kind = "Config",
        Clusters = Array.Empty<Cluster>(),
        Users = Array.Empty<User>(),
        Contexts = Array.Empty<Context>(),
    };

    /// The folder of a new file, owner-only where the platform carries Unix modes.
    static void CreateTheFolderOf(string path)
    {
        // GetDirectoryName is non-null for the rooted, resolved paths that reach here.
        var folder = Path.GetDirectoryName(path)!;
        if (OperatingSystem.IsWindows())
            Directory.CreateDirectory(folder);
        else
            Directory.CreateDirectory(folder, UnixFileMode.UserExecute | UnixFileMode.UserWrite | UnixFileMode.UserRead);
    }

    /// The file as written at `mode` — `UnixCreateMode` applies the permissions at creation, and the mode is set again
    /// afterwards, as a file that already existed keeps its old one. Windows carries no Unix mode at all.
    static async Task WriteFileAsync(string path, byte[] content, UnixFileMode mode, CancellationToken cancellationToken)
    {
        // Create truncates a file that already exists at path, which matters for the backup name.
        var options = new FileStreamOptions { Mode = FileMode.Create, Access = FileAccess.Write };
        if (!OperatingSystem.IsWindows())
            options.UnixCreateMode = mode;

        await using (var file = new FileStream(path, options))
            await file.WriteAsync(content, cancellationToken);

        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(path, mode);
    }
}
