/*
 * Immutable record holding a required label, a disabled flag and an EventCallback; when OnClick is
 * left unset, it has no delegate.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Feedback;

[ImmutableObject(true)]
public sealed record NotificationAction
{
    public required string Label { get; init; }
    public bool Disabled { get; init; }
    public EventCallback OnClick { get; init; }
}
