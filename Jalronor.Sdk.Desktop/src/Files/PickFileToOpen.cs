using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Asks the user for a file to open among <see cref="Kinds"/> (none: any file); its path, or null when cancelled.</summary>
public sealed record PickFileToOpen(IReadOnlyList<FileKind> Kinds) : IQuery<string?>;

internal sealed class PickFileToOpenHandler(IFileDialogs dialogs) : IQueryHandler<PickFileToOpen, string?>
{
    public Task<string?> HandleAsync(PickFileToOpen query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return dialogs.OpenAsync(query.Kinds, cancellationToken);
    }
}
