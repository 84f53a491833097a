namespace Jalronor.Sdk.Ui.Primitives.Actions;

public sealed partial class ToolbarButton
{
    /// <summary>Whether the button draws the chevron of a dropdown.</summary>
    private bool HasArrow => Dropdown;
}
