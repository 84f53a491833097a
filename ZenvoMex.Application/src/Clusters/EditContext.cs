using System.Runtime.CompilerServices;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Domain.Clusters;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// This command edits one of the user's contexts — renaming it and
/// changing the cluster, user or namespace it points to — in the file
/// it is declared in.
/// </summary>
/// <remarks>
/// The edit is trimmed and checked against the file and the context it
/// replaces before anything is written; a failed check, a context that
/// cannot be found, or a failed write is returned as a refusal rather
/// than thrown.
/// </remarks>
public sealed record EditContext : ICommand<ContextChange>
{
    public required string Context { get; init; }
    public required string Name { get; init; }
    public required string Cluster { get; init; }
    public required string User { get; init; }
    public string? Namespace { get; init; }
}

internal sealed class EditContextHandler(IKubeconfigWriter writer)
    : ICommandHandler<EditContext, ContextChange>
{
    public async Task<ContextChange> HandleAsync(EditContext command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        var reading = await writer.FindAsync(command.Context, cancellationToken);
        if (reading.Declaration is not { } declaration)
        {
            // When no declaration is found, the outcome is expected to carry the error, so it is
            // read without a null check.
            return Refused(reading.Outcome.Error!);
        }

        // The edit is trimmed before it is checked or written, so surrounding whitespace in any
        // field never reaches the file.
        var edit = new ContextEdit
        {
            Name = command.Name,
            Cluster = command.Cluster,
            User = command.User,
            Namespace = command.Namespace,
        }.Trimmed();
        if (edit.CheckAgainst(declaration.File, declaration.Context).Error is { } mistake)
        {
            return Refused(mistake);
        }

        // The file is written only after the edit has passed its checks against the declaration it
        // replaces.
        var outcome = await writer.EditAsync(declaration, edit, cancellationToken);
        if (outcome.Error is { } error)
        {
            return Refused(error);
        }

        // This is the trimmed name, which can differ from command.Name.
        return new ContextChange { Name = edit.Name };
    }

    private static ContextChange Refused(Jalronor.Sdk.Domain.Error error)
        => new() { Refusal = ContextRefusals.Of(error) };
}
