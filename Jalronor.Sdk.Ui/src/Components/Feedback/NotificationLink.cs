/*
 * Immutable record holding a required label and an EventCallback; unlike NotificationAction, it
 * has no disabled flag.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Feedback;

[ImmutableObject(true)]
public sealed record NotificationLink
{
    public required string Label { get; init; }
    public EventCallback OnClick { get; init; }
}
