using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The secrets of saved projects, kept in a secret store under a scope so two apps (or two kinds
/// of project) never read each other's.
/// </summary>
public sealed class SavedProjectSecrets
{
    readonly ISecretStore _store;
    readonly string _scope;

    public SavedProjectSecrets(ISecretStore store, string scope)
    {
        ArgumentNullException.ThrowIfNull(store);
        ArgumentException.ThrowIfNullOrWhiteSpace(scope);
        _store = store;
        _scope = scope;
    }

    /// <summary>The project's secrets among <paramref name="names"/> that are kept, by name.</summary>
    public async Task<IReadOnlyDictionary<string, string>> ReadAsync(
        SavedProjectId project, IEnumerable<string> names, CancellationToken cancellationToken)
    {
        Dictionary<string, string> found = new(StringComparer.Ordinal);
        foreach (var name in names)
        {
            if (await _store.ReadAsync(KeyOf(project, name), cancellationToken).ConfigureAwait(false) is { } secret)
                found[name] = secret;
        }
        return found;
    }

    public Task WriteAsync(SavedProjectId project, string name, string secret, CancellationToken cancellationToken) =>
        _store.WriteAsync(KeyOf(project, name), secret, cancellationToken);

    public Task DeleteAsync(SavedProjectId project, string name, CancellationToken cancellationToken) =>
        _store.DeleteAsync(KeyOf(project, name), cancellationToken);

    string KeyOf(SavedProjectId project, string name) => $"{_scope}/{project}/{name}";
}
