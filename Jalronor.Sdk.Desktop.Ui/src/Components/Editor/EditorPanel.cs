/*
 * Record tying an editor tab to a group number, an id and a hidden flag, all required at creation.
 */
namespace Jalronor.Sdk.Desktop.Ui.Components.Editor;

public sealed record EditorPanel<TTab>
	where TTab : class, IEditorTab
{
	public required TTab Tab { get; init; }
	public required int Group { get; init; }
	public required string Id { get; init; }
	public required bool Hidden { get; init; }
}
