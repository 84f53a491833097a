namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>
/// Хранилище размеров диалоговых окон по ключу.
/// </summary>
public interface IDialogSizes
{
	/// <summary>
	/// Returns null when nothing is stored for the key.
	/// </summary>
	ValueTask<DialogSize?> ReadAsync(string key, CancellationToken cancellationToken = default);

	/// <summary>
	/// Stores size under key for a later read.
	/// </summary>
	ValueTask KeepAsync(string key, DialogSize size, CancellationToken cancellationToken = default);
}
