namespace Jalronor.Sdk.Ui.Primitives.Actions;

public sealed partial class Link
{
    /// <summary>Whether the link opens a panel: a link drawn with the dropdown chevron does.</summary>
    private bool HasPopup => Dropdown;
}
