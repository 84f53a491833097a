using System;

namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// A named condition on a Kubernetes object and its status. Conditions report their status as the strings
/// <c>"True"</c>/<c>"False"</c>/<c>"Unknown"</c>, which is why <see cref="Status"/> is a string rather than a bool.
/// </summary>
public sealed record InspectedCondition
{
    /// <summary>The status <see cref="Status"/> holds when the condition is met.</summary>
    public const string True = "True";

    /// <summary>The status <see cref="Status"/> holds when the condition is not met.</summary>
    public const string False = "False";

    /// <summary>The condition's <c>type</c> — <c>Available</c>, <c>Ready</c>, <c>Bound</c>, and the like.</summary>
    public required string Type { get; init; }

    /// <summary><see cref="True"/>, <see cref="False"/>, or <c>Unknown</c>.</summary>
    public required string Status { get; init; }

    /// <summary>Why it holds — a controller names the machine-readable cause here.</summary>
    public string? Reason { get; init; }

    /// <summary>Human prose about the cause, when a controller wrote any.</summary>
    public string? Message { get; init; }

    /// <summary>When the condition last <i>changed</i> state.</summary>
    public DateTimeOffset? Since { get; init; }

    /// <summary>When the controller last <i>wrote</i> the condition.</summary>
    public DateTimeOffset? UpdatedAt { get; init; }

    /// <summary>Whether <see cref="Status"/> says the condition is met.</summary>
    public bool Holds => Status is True;
}
