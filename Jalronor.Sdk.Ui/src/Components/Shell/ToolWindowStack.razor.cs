using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
///     A stretch of dock with one window per item and a splitter between each pair of
///     neighbours, in order. How big each window is belongs to the owner, not to this.
/// </summary>
/// <typeparam name="TItem">
///     What each window is chosen by.
/// </typeparam>
public sealed partial class ToolWindowStack<TItem> : ComponentBase
{
    /// <summary>The windows, in the order they're ordered in the layout.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<TItem> Items { get; set; }

    /// <summary>How the windows are laid out inside their stretch.</summary>
    [Parameter]
    public SplitterOrientation Orientation { get; set; }

    /// <summary>
    ///     The size, in CSS pixels, of each window, one per item in order.
    /// </summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<int> Shares { get; set; }

    /// <summary>
    ///     How far each window may be dragged, one per item in order.
    /// </summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<SplitterLimits> Limits { get; set; }

    /// <summary>
    ///     The id of a window's element, which the divider after it controls.
    /// </summary>
    [Parameter, EditorRequired]
    public required Func<TItem, string> IdOf { get; set; }

    /// <summary>
    ///     The name a divider is reachable under, jointly for the two windows it touches.
    /// </summary>
    [Parameter, EditorRequired]
    public required Func<TItem, TItem, string> LabelOf { get; set; }

    /// <summary>
    /// Passed to every splitter in the stack unchanged.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Variable { get; set; }

    /// <summary>
    /// Hides every splitter in the stack together; the windows are not affected.
    /// </summary>
    [Parameter]
    public bool Hidden { get; set; }

    /// <summary>The window drawn for an item.</summary>
    [Parameter, EditorRequired]
    public required RenderFragment<TItem> ChildContent { get; set; }


    /// <summary>
    ///     A drag of the divider after <b>Item</b>, with the new sizes of it and its neighbour.
    /// </summary>
    [Parameter]
    public EventCallback<ItemResized<TItem>> OnResize { get; set; }

    /// <summary>
    /// Passed to every splitter unchanged, so the owner hears area changes from any divider.
    /// </summary>
    [Parameter]
    public EventCallback<int> OnAreaResize { get; set; }


    /// <summary>
    /// The pair's combined size stays fixed, so the neighbour takes what the dragged window gives
    /// up. With shares 300 and 200 and a new size of 350, the neighbour gets 150. Clamped at zero
    /// if the size exceeds the pair's total. Shares and Limits must have at least as many entries
    /// as Items, since index + 1 is read.
    /// </summary>
    private Task ResizedAsync(int index, int size) => OnResize.InvokeAsync(new()
    {
        Item = Items[index],
        Size = size,
        Neighbour = Items[index + 1],
        NeighbourSize = Math.Max(Shares[index] + Shares[index + 1] - size, 0)
    });
}
