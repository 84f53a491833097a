using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Settings;

namespace Jalronor.Sdk.Desktop.Reopening;

/// <summary>Remembers <see cref="Project"/> as the one to open again at the next start.</summary>
public sealed record KeepReopenedProject(string Project) : ICommand;

/// <summary>Forgets the project to open again.</summary>
public sealed record ForgetReopenedProject : ICommand;

/// <summary>The project to open again, the first time it is asked in a run; null after that or when there is none.</summary>
public sealed record TakeProjectToReopen : IQuery<string?>;

/// <summary>Whether this run has taken its project to reopen.</summary>
internal sealed class ReopeningTaken
{
    int _taken;

    public bool Take() => Interlocked.Exchange(ref _taken, 1) == 0;
}

internal sealed class ReopeningHandlers(DesktopSettingsFile file, ReopeningTaken taken)
    : ICommandHandler<KeepReopenedProject>, ICommandHandler<ForgetReopenedProject>, IQueryHandler<TakeProjectToReopen, string?>
{
    const string Key = "reopen";

    public Task HandleAsync(KeepReopenedProject command, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(command?.Project, nameof(command));
        return file.WriteAsync(Key, command.Project, DesktopJsonContext.Default.String, cancellationToken);
    }

    public Task HandleAsync(ForgetReopenedProject command, CancellationToken cancellationToken) =>
        file.WriteAsync(Key, null, DesktopJsonContext.Default.String, cancellationToken);

    public async Task<string?> HandleAsync(TakeProjectToReopen query, CancellationToken cancellationToken) =>
        taken.Take() ? await file.ReadAsync(Key, DesktopJsonContext.Default.String, cancellationToken).ConfigureAwait(false) : null;
}
