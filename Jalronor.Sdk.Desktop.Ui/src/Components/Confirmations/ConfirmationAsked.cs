/*
 * Record pairing a desktop confirmation with an asked flag; both must be set when the record is
 * created.
 */
using Jalronor.Sdk.Desktop.Confirmations;

namespace Jalronor.Sdk.Desktop.Ui.Components.Confirmations;

public sealed record ConfirmationAsked
{
	public required DesktopConfirmation Confirmation { get; init; }
	public required bool Asked { get; init; }
}
