/*
 * Immutable record that pairs a key with an expanded flag, and both must be set at initialization.
 */
using System.ComponentModel;

namespace Jalronor.Sdk.Ui.Components.Feedback;

[ImmutableObject(true)]
public sealed record NotificationExpansion
{
    public required string Key { get; init; }
    public required bool Expanded { get; init; }
}
