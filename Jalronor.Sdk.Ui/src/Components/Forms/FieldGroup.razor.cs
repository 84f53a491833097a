#region

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

#endregion

namespace Jalronor.Sdk.Ui.Components.Forms;

/// <summary>A group of fields, the input half of it on a lock so that their edges line up.</summary>
public sealed class FieldGroup : ComponentBase, IAsyncDisposable
{
    private const string TheModule = "./_content/Jalronor.Sdk.Ui/Components/Forms/FieldGroup.razor.js";

    /// <summary>
    /// Members are counted by identity, so repeated word from the same member neither counts twice
    /// nor needs balancing.
    /// </summary>
    private readonly HashSet<object> _filling = [];

    private bool _disposed;
    private ElementReference _root;
    private IJSObjectReference? _module;

    /// <summary>False until a render decides between written out and fit edge to edge, for otherwise a freshly rendered group would always be told to move.</summary>
    private bool _laid;

    /// <summary>The rows, each wrapped as a <see cref="FieldGroupItem" />.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>An explicit width for the labels, for the two groups that sit side by side and must agree on it.</summary>
    [Parameter]
    public string? LabelWidth { get; set; }

    /// <summary>The group this one sits inside, when there is one: it supplies the label width.</summary>
    [CascadingParameter]
    private FieldGroup? Outer { get; set; }

    [Inject]
    private IJSRuntime Script { get; set; } = null!;

    /// <summary>Whether a member of it sits on a lock, and so the group along with it.</summary>
    private bool Fills
    {
        get => _filling.Count > 0;
    }

    /// <summary>The classes, the group's plus one for the mode this render is in.</summary>
    private string Classes
    {
        get => string.Join(' ', new[]
        {
            "field-group",
            Outer is null ? null : "field-group-nested",
            Fills ? "field-group-fill" : null
        }.OfType<string>());
    }

    /// <summary>The inline style: the width of the labels, unless the group reads the width the outer one lays out instead.</summary>
    private string? Style
    {
        get => LabelWidth is null ? null : $"--field-group-label-width: {LabelWidth}";
    }

    /// <summary>Receives word from a member of this group that fills it, from its own groups and not from further down.</summary>
    internal void Hold(object member, bool fills)
    {
        // A member of it may be released past the group itself. There is nothing to tell.
        if (_disposed)
            return;

        // Only a change between empty and non-empty is passed outward and rerendered; any other
        // change is absorbed here.
        var was = Fills;

        if (fills)
            _filling.Add(member);
        else
            _filling.Remove(member);

        if (was == Fills)
            return;

        // The outer group is told before this one rerenders, so every group up the chain takes on
        // the fill mode.
        Outer?.Hold(this, Fills);
        StateHasChanged();
    }

    /// <summary>Passes word on to the outer group at an end, or the member will be released without it.</summary>
    public async ValueTask DisposeAsync()
    {
        // Withdrawn before marking disposed, so the outer group never keeps counting a group that
        // has gone.
        Outer?.Hold(this, false);
        _disposed = true;

        await LetGoAsync();
    }

    /// <summary>Releases the module, the locked controls along with it.</summary>
    private async ValueTask LetGoAsync()
    {
        if (_module is null)
            return;

        try
        {
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The tree this lived in has gone already.
        }
    }

    protected override void OnParametersSet()
    {
        // Nested groups take their label width from the outer one, so a second width would leave
        // the columns disagreeing.
        if (Outer is not null && LabelWidth is not null)
            throw new InvalidOperationException(
                $"A group of fields inside another was given {nameof(LabelWidth)}, whereas the width of its" +
                " labels is that of the outer group.");
    }

    /// <summary>
    /// Runs after every render but calls the script only when the mode differs from the one last
    /// applied.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only when the mode has changed.
        if (Fills == _laid)
            return;

        // Set before the await, so a render arriving meanwhile does not make the same call again.
        _laid = Fills;

        // Loaded only when needed, which is here: no group that never fills wants it at all.
        _module ??= await Script.InvokeAsync<IJSObjectReference>("import", TheModule);

        // Disposal may come while the import is awaited; the module just loaded is released here
        // instead of used.
        if (_disposed)
        {
            await LetGoAsync();

            return;
        }

        // The root reference is captured during the render that precedes this, so it is set by
        // now.
        await _module.InvokeVoidAsync(_laid ? "fill" : "release", _root);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", Classes);
        builder.AddAttribute(2, "style", Style);
        builder.AddElementReferenceCapture(3, value => _root = value);
        builder.OpenComponent<CascadingValue<FieldGroup>>(4);
        builder.AddComponentParameter(5, nameof(CascadingValue<FieldGroup>.Value), this);
        // Fixed, since the value is always this instance; descendants never rerender on account of
        // it.
        builder.AddComponentParameter(6, nameof(CascadingValue<FieldGroup>.IsFixed), true);
        builder.AddComponentParameter(7, nameof(CascadingValue<FieldGroup>.ChildContent),
            (RenderFragment)(content => content.AddContent(8, ChildContent)));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
