using System;

namespace Jalronor.Sdk.Desktop.Ui.Components.Help;

/// <summary>
/// A documentation article the desktop shell can show in its Help window
/// together with a location to copy.
/// </summary>
public sealed record HelpTopic
{
    /// <summary>
    /// Gets the topic's stable identifier.
    /// </summary>
    public required string Key { get; init; }

    /// <summary>
    /// Gets the website address for this article.
    /// </summary>
    public required Uri Address { get; init; }
}
