/*
 * Immutable record holding required search text plus MatchCase and Regex flags, both false unless
 * set.
 */
using System.ComponentModel;

namespace Jalronor.Sdk.Ui.Components.Forms;

[ImmutableObject(true)]
public sealed record SearchQuery
{
    public required string Text { get; init; }
    public bool MatchCase { get; init; }
    public bool Regex { get; init; }
}
