/*
 * Loads and stores one editor session per scope as a JSON file in the app's data folder, and the
 * handlers below serve GetEditorSession and SaveEditorSession through it. Each read or write
 * builds a new DesktopJsonFile for the scope's file name and disposes it when the call ends, so no
 * file object is kept between calls. The scope itself never appears in the file name, only a hash
 * of it.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>The editor session kept for <see cref="Scope"/>, or the fresh one when none is.</summary>
public sealed record GetEditorSession<TSession>(string Scope) : IQuery<TSession>;

/// <summary>Keeps <see cref="Session"/> as the editor session of <see cref="Scope"/>.</summary>
public sealed record SaveEditorSession<TSession>(string Scope, TSession Session) : ICommand;

/// <summary>The editor sessions of the app, one file per scope in the app's folder.</summary>
internal sealed class EditorSessionFiles<TSession>(
    IAppDataFolder folder, JsonTypeInfo<TSession> typeInfo, TSession fresh, TimeProvider time, ILogger<EditorSessionFiles<TSession>> log)
    where TSession : class
{
    public async Task<TSession> ReadAsync(string scope, CancellationToken cancellationToken)
    {
        await using var file = FileOf(scope);
        return (await file.ReadAsync(cancellationToken).ConfigureAwait(false)).Value;
    }

    public async Task WriteAsync(string scope, TSession session, CancellationToken cancellationToken)
    {
        await using var file = FileOf(scope);
        await file.WriteAsync(session, cancellationToken).ConfigureAwait(false);
    }

    DesktopJsonFile<TSession> FileOf(string scope)
    {
        // A blank scope throws here, before any file object is made, for reads and writes alike.
        ArgumentException.ThrowIfNullOrWhiteSpace(scope);
        // SHA-256 of the scope's UTF-8 bytes, keeping the first 12 of its 32 bytes, gives 24
        // lowercase hex digits, so the same scope always names the same file.
        var name = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(scope)).AsSpan(0, 12));
        return new DesktopJsonFile<TSession>(folder, $"session.{name}.json", typeInfo, fresh, time, log);
    }
}

internal sealed class EditorSessionHandlers<TSession>(EditorSessionFiles<TSession> files)
    : IQueryHandler<GetEditorSession<TSession>, TSession>, ICommandHandler<SaveEditorSession<TSession>>
    where TSession : class
{
    public Task<TSession> HandleAsync(GetEditorSession<TSession> query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return files.ReadAsync(query.Scope, cancellationToken);
    }

    public Task HandleAsync(SaveEditorSession<TSession> command, CancellationToken cancellationToken)
    {
        // Only a null command or session is refused here; a blank scope is refused later, when the
        // file name is built.
        ArgumentNullException.ThrowIfNull(command?.Session, nameof(command));
        return files.WriteAsync(command.Scope, command.Session, cancellationToken);
    }
}
