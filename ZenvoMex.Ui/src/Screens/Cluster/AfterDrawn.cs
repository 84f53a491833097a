using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// Runs an action after each time it has drawn. Clamping a column into range reads another column's width,
/// a number the DOM knows only once the table has rendered, so the action runs after the draw rather than
/// before it.
/// </summary>
internal sealed class AfterDrawn : ComponentBase
{
    /// <summary>What to run after a draw.</summary>
    [Parameter, EditorRequired] public required Func<Task> Then { get; set; }

    /// <summary>
    /// This runs after every render, not only the first, because column widths can change whenever
    /// the table redraws.
    /// </summary>
    protected override Task OnAfterRenderAsync(bool firstRender) => Then();
}
