namespace Jalronor.Sdk.Ui.Primitives.Tables;

public sealed partial class TableCell
{
    /// <summary>Whether the cell draws a grip: only when someone listens to <see cref="OnResize"/>.</summary>
    private bool Resizable => OnResize.HasDelegate;
}
