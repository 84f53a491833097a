namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>
/// Место сообщения проверки.
/// </summary>
public enum ValidationPlacement
{
	/// <summary>Над полем ввода.</summary>
	Above,

	/// <summary>Под полем ввода.</summary>
	Below,
}
