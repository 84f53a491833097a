using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Application.Clusters;

using ZenvoMex.Contracts.Clusters;

/// <summary>
/// Puts the desktop's contexts in the shapes its thin projects consume: the list view the
/// destinations pass on, and the flat lines the list renders.
/// </summary>
/// <example>
/// <code><![CDATA[
/// var welcome = await dispatcher.QueryAsync(new ListWelcomeContexts { Search = search }, cancellationToken);
/// ]]></code>
/// </example>
///
/// <returns>Those contexts, whether or not a file behind them could be read.</returns>
public sealed record ListWelcomeContexts : IQuery<WelcomeContexts>
{
    /// <summary>The search box's current text.</summary>
    ///
    /// <returns>The text.</returns>
    public string Search { get; init; } = string.Empty;

    /// <summary>The context now opened, which becomes <see cref="WelcomeContexts.Selected" /> when still declared.</summary>
    ///
    /// <returns>The identity.</returns>
    public string? Selected { get; init; }

    /// <summary>
    /// The contexts the caller has already read, when it has some, so the file is not read a second time.
    /// </summary>
    ///
    /// <returns>What was read, or <c>null</c> to read it here.</returns>
    public ClusterContextList? Listed { get; init; }

    /// <summary>
    /// The sentences the contexts are shown with, from the desktop's messages.
    /// </summary>
    ///
    /// <returns>The sentences.</returns>
    public required WelcomeContextWords Words { get; init; }
}
