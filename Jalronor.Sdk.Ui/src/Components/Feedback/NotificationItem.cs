using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalronor.Sdk.Ui.Components.Feedback;

[ImmutableObject(true)]
public sealed record NotificationItem
{
    public required string Key { get; init; }
    public required NotificationKind Kind { get; init; }
    public required string Title { get; init; }
    public string? Text { get; init; }
    /// <summary>The name of the message the notice tells, so it can be told apart whatever the language.</summary>
    public string? Message { get; init; }
    public string? Error { get; init; }
    public NotificationAction? Action { get; init; }
    /// <summary>
    /// Record equality compares Links by list reference, not contents. Items without links share
    /// one empty array, so they still compare equal.
    /// </summary>
    public IReadOnlyList<NotificationLink> Links { get; init; } = Array.Empty<NotificationLink>();
    public bool Expanded { get; init; }
}
