using Jalronor.Sdk.Ui.Components.Charts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static Jalronor.Sdk.Ui.Components.Graphs.GraphDrawing;

namespace Jalronor.Sdk.Ui.Components.Graphs;

/// <summary>
/// Draws a <see cref="GraphDrawing"/> in SVG: the edges as arrows, the nodes as boxes in their tone with their badge.
/// A node is chosen with a click, activated with a double click or Enter, and asks for its menu with the context
/// click. The view shows the whole graph until <see cref="RevealAsync"/> brings one node into the middle;
/// <see cref="FitAsync"/> shows the whole again. A drawing with no node shows <see cref="Empty"/> instead.
/// </summary>
public sealed class GraphView : ComponentBase
{
    /// <summary>The most of the graph a revealed node is shown with, in the drawing's units.</summary>
    private const double Near = 960;
    private const double NearHeight = 600;

    private static int _views;

    private readonly string _arrow = $"graph-arrow-{Interlocked.Increment(ref _views)}";

    /// <summary>The part of the drawing in view, or <see langword="null"/> for the whole of it.</summary>
    private (double X, double Y, double Width, double Height)? _view;

    [Parameter, EditorRequired]
    public required GraphDrawing Drawing { get; set; }

    /// <summary>What screen readers call the graph.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>The id of the chosen node.</summary>
    [Parameter]
    public string? Selected { get; set; }

    [Parameter]
    public EventCallback<string> SelectedChanged { get; set; }

    /// <summary>A node was activated, with its id.</summary>
    [Parameter]
    public EventCallback<string> OnActivate { get; set; }

    /// <summary>A node asked for its menu.</summary>
    [Parameter]
    public EventCallback<GraphMenuRequest> OnMenu { get; set; }

    [Parameter]
    public RenderFragment? Empty { get; set; }

    /// <summary>Shows the whole graph.</summary>
    public Task FitAsync()
    {
        _view = null;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>Brings the node with the id <paramref name="id"/> into the middle of the view; a node not drawn changes nothing.</summary>
    public Task RevealAsync(string id)
    {
        if (Drawing.PlaceOf(id) is not { } node)
        {
            return Task.CompletedTask;
        }

        // A graph smaller than the near view is shown whole; a larger one is cut to the near view around the node,
        // kept inside the drawing.
        var width = Math.Min(Drawing.Width, Near);
        var height = Math.Min(Drawing.Height, NearHeight);
        var x = Math.Clamp(node.X + NodeWidth / 2 - width / 2, 0, Drawing.Width - width);
        var y = Math.Clamp(node.Y + NodeHeight / 2 - height / 2, 0, Drawing.Height - height);
        _view = (x, y, width, height);
        return InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "graph-view");
        if (Drawing is not { IsEmpty: false } drawing)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "graph-view-empty");
            builder.AddContent(4, Empty);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        var (x, y, width, height) = _view ?? (0, 0, drawing.Width, drawing.Height);
        builder.OpenElement(5, "svg");
        builder.AddAttribute(6, "class", "graph-view-plot");
        builder.AddAttribute(7, "viewBox", $"{Number(x)} {Number(y)} {Number(width)} {Number(height)}");
        builder.AddAttribute(8, "role", "group");
        builder.AddAttribute(9, "aria-label", Label);
        builder.AddAttribute(10, "style", "width: 100%; height: 100%; font-size: 12px");

        builder.OpenElement(11, "defs");
        builder.OpenElement(12, "marker");
        builder.AddAttribute(13, "id", _arrow);
        builder.AddAttribute(14, "viewBox", "0 0 10 10");
        builder.AddAttribute(15, "refX", "10");
        builder.AddAttribute(16, "refY", "5");
        builder.AddAttribute(17, "markerWidth", "7");
        builder.AddAttribute(18, "markerHeight", "7");
        builder.AddAttribute(19, "orient", "auto-start-reverse");
        builder.OpenElement(20, "path");
        builder.AddAttribute(21, "d", "M0,0 L10,5 L0,10 z");
        builder.AddAttribute(22, "style", "fill: var(--graph-edge, #888)");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        foreach (var edge in drawing.Edges)
        {
            builder.OpenElement(23, "g");
            builder.SetKey(edge.Edge.Id);
            builder.AddAttribute(24, "class", "graph-edge");
            builder.AddAttribute(25, "data-edge", edge.Edge.Id);
            builder.OpenElement(26, "path");
            builder.AddAttribute(27, "d", edge.Path);
            builder.AddAttribute(28, "marker-end", $"url(#{_arrow})");
            builder.AddAttribute(29, "style", $"fill: none; stroke: var(--graph-edge, #888); stroke-width: 1.2{(edge.Edge.Dashed ? "; stroke-dasharray: 5 4" : "")}");
            builder.CloseElement();
            if (edge.Edge.Label is { Length: > 0 } label)
            {
                builder.OpenElement(30, "text");
                builder.AddAttribute(31, "x", Number(edge.LabelX));
                builder.AddAttribute(32, "y", Number(edge.LabelY - 3));
                builder.AddAttribute(33, "text-anchor", "middle");
                builder.AddAttribute(34, "style", "fill: currentColor; opacity: 0.7; font-size: 10px");
                builder.AddContent(35, label);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        foreach (var node in drawing.Nodes)
        {
            builder.OpenRegion(36);
            Node(builder, node);
            builder.CloseRegion();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void Node(RenderTreeBuilder builder, PlacedNode placed)
    {
        var node = placed.Node;
        var id = node.Id;
        var chosen = id == Selected;
        var colour = ChartScales.ColourOf(node.Tone);

        builder.OpenElement(0, "g");
        builder.SetKey(id);
        builder.AddAttribute(1, "class", chosen ? "graph-node graph-node-selected" : "graph-node");
        builder.AddAttribute(2, "data-node", id);
        builder.AddAttribute(3, "transform", $"translate({Number(placed.X)},{Number(placed.Y)})");
        builder.AddAttribute(4, "role", "button");
        builder.AddAttribute(5, "tabindex", "0");
        builder.AddAttribute(6, "aria-pressed", chosen ? "true" : "false");
        builder.AddAttribute(7, "aria-label", node.Caption is null ? node.Label : $"{node.Label}, {node.Caption}");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectedChanged.InvokeAsync(id)));
        builder.AddAttribute(9, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnActivate.InvokeAsync(id)));
        builder.AddAttribute(10, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, pointer => OnMenu.InvokeAsync(new GraphMenuRequest { Id = id, X = pointer.ClientX, Y = pointer.ClientY })));
        builder.AddEventPreventDefaultAttribute(11, "oncontextmenu", true);
        builder.AddAttribute(12, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, pressed => pressed.Key switch
        {
            "Enter" => OnActivate.InvokeAsync(id),
            " " => SelectedChanged.InvokeAsync(id),
            _ => Task.CompletedTask,
        }));
        builder.OpenElement(13, "title");
        builder.AddContent(14, node.Label);
        builder.CloseElement();
        builder.OpenElement(15, "rect");
        builder.AddAttribute(16, "width", Number(NodeWidth));
        builder.AddAttribute(17, "height", Number(NodeHeight));
        builder.AddAttribute(18, "rx", "4");
        builder.AddAttribute(19, "style", $"fill: var(--graph-node, #8881); stroke: {colour}; stroke-width: {(chosen ? "3" : "1.5")}");
        builder.CloseElement();
        builder.OpenElement(20, "text");
        builder.AddAttribute(21, "x", "10");
        builder.AddAttribute(22, "y", node.Caption is null ? "27" : "19");
        builder.AddAttribute(23, "style", "fill: currentColor");
        builder.AddContent(24, Cut(node.Label, 24));
        builder.CloseElement();
        if (node.Caption is { } caption)
        {
            builder.OpenElement(25, "text");
            builder.AddAttribute(26, "x", "10");
            builder.AddAttribute(27, "y", "35");
            builder.AddAttribute(28, "style", "fill: currentColor; opacity: 0.6; font-size: 10px");
            builder.AddContent(29, Cut(caption, 30));
            builder.CloseElement();
        }

        if (node.Badge is { } badge)
        {
            builder.OpenElement(30, "g");
            builder.AddAttribute(31, "class", "graph-node-badge");
            builder.OpenElement(32, "circle");
            builder.AddAttribute(33, "cx", Number(NodeWidth));
            builder.AddAttribute(34, "cy", "0");
            builder.AddAttribute(35, "r", "9");
            builder.AddAttribute(36, "style", $"fill: {colour}");
            builder.CloseElement();
            builder.OpenElement(37, "text");
            builder.AddAttribute(38, "x", Number(NodeWidth));
            builder.AddAttribute(39, "y", "4");
            builder.AddAttribute(40, "text-anchor", "middle");
            builder.AddAttribute(41, "style", "fill: #fff; font-size: 10px");
            builder.AddContent(42, badge);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>A word cut to what fits in the box.</summary>
    private static string Cut(string text, int room) => text.Length <= room ? text : text[..(room - 1)] + "…";
}
