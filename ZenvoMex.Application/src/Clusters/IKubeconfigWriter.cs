using ZenvoMex.Domain.Clusters;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// Changes what a context declares, in the file the context is filed in (`contexts.md` "Change").
///
/// Writing goes through the formats library's own editing rather than reserialising the whole file (`containers.md` "How Telnerix Reads Text Formats") - what the operator wrote by hand, the comments included, stays where it is, and the rewrite keeps the file's own indentation and spacing.
/// </summary>
public interface IKubeconfigWriter
{
    /// <summary>Finds the file a context is declared in</summary>
    /// <param name="context">The context's name</param>
    /// <param name="cancellationToken">Whether to stop reading - the file may not be on the device anymore (`contexts.md` "Change")</param>
    /// <returns>What was found - and the choices when the context turned out to be declared in more than one file</returns>
    Task<ContextDeclarationReading> FindAsync(string context, CancellationToken cancellationToken);

    /// <summary>Writes the declaration's values - replacing the string values <paramref name="edit"/> lists and removing the ones it marks for removal</summary>
    /// <remarks>
    /// A failure when the file or the declaration is no longer there exactly as they were found - the screen reloads rather than writing what it read before the file changed under it (`contexts.md` "Change").
    /// </remarks>
    /// <param name="declaration">What <see cref="IKubeconfigWriter.FindAsync"/> reported</param>
    /// <param name="edit">What to write</param>
    /// <param name="cancellationToken">Whether to stop reading or writing</param>
    /// <returns>The outcome</returns>
    Task<Result> EditAsync(ContextDeclaration declaration, ContextEdit edit, CancellationToken cancellationToken);

    /// <summary>Removes one declaration from the file it is in</summary>
    /// <param name="declaration">What <see cref="FindAsync"/> reported</param>
    /// <param name="cancellationToken">Whether to stop reading or writing</param>
    /// <returns>The outcome</returns>
    Task<Result> RemoveAsync(ContextDeclaration declaration, CancellationToken cancellationToken);

    /// <summary>Every declaration, in every readable file, in the order Telnerix reads them</summary>
    /// <remarks>
    /// The formats library's own read of each file (`containers.md` "How Telnerix Reads Text Formats"), over the same resolved paths the screens read from (`paths.md`) - the file each one is in is what the add screen's existing-context checks name and what the add writes to.
    /// </remarks>
    /// <param name="cancellationToken">Whether to stop reading</param>
    /// <returns>What was read, and where the reading stopped being complete</returns>
    Task<KubeconfigDeclarationsReading> ReadDeclarationsAsync(CancellationToken cancellationToken);

    /// <summary>Adds one declaration to the operator's primary kubeconfig</summary>
    /// <remarks>
    /// The formats library's own addition - the first file on the platform default (`containers.md` "How Telnerix Reads Text Formats") - so the file keeps what the operator wrote by hand and its indentation. Creates the file and its folder when neither is there, which is what a first add means.
    ///
    /// A failure when a file the path list resolved exists but does not read back (`reliability.md` "Reaching resources outside local storage") - an addition the operator then finds was never made is too costly to risk.
    /// </remarks>
    /// <param name="context">What the new declaration declares - name, cluster, authentication and defaults</param>
    /// <param name="cancellationToken">Whether to stop reading or writing</param>
    /// <returns>The outcome, including what the file did not allow</returns>
    Task<Result> AddAsync(NewContext context, CancellationToken cancellationToken);
}
