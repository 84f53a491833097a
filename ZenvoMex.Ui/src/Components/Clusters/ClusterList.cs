using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Overlays;
using ZenvoMex.Contracts.Clusters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace ZenvoMex.Ui.Components.Clusters;

/// <summary>
/// The clusters the desktop knows about, as a list box with one icon per cluster. The name is the
/// key. A click selects a cluster; a double-click or the Return key opens it.
///
/// The list takes the keyboard's focus and keeps an active descendant pointing at the selected icon,
/// so Tab reaches the list once and the arrow keys then move between the icons. Editing and forgetting
/// a cluster are offered from a context menu, opened with the right button or the context menu key.
/// </summary>
public sealed class ClusterList : ComponentBase, IAsyncDisposable
{
    public const string Script = "./_content/ZenvoMex.Ui/Components/Clusters/ClusterList.razor.js";

    // The two things the menu can be opened to do, and the key each is offered under.
    private const string TheEdit = "edit";
    private const string TheRemoval = "remove";

    // The list of these icons, that takes the keyboard; and the script beside it.
    private ElementReference _list;

    private IJSObjectReference? _module;

    // The prefix of the ids given to the icons, which the active descendant and the menu point at.
    private readonly string _ids = $"cluster-{Guid.NewGuid():N}";

    // The context menu, open or not, and the cluster and place it was opened for - with the right
    // button, or with the keyboard's context menu key.
    private (string Name, PopupOrigin Origin)? _menu;

    // The icon the list was last scrolled to, so that it is revealed only when the selection changes.
    private string? _revealed;

    [Parameter, EditorRequired]
    public required IReadOnlyList<ClusterContextView> Contexts { get; set; }

    /// <summary>The accessible name of the list.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    [Parameter]
    public string? Selected { get; set; }

    [Parameter]
    public EventCallback<string> SelectedChanged { get; set; }

    [Parameter]
    public EventCallback<string> OnOpen { get; set; }

    /// <summary>The cluster being connected to, which is shown as busy.</summary>
    [Parameter]
    public string? Connecting { get; set; }

    /// <summary>Fired when someone chooses to edit one; absent, and the menu offers no edit.</summary>
    [Parameter]
    public EventCallback<string> OnEdit { get; set; }

    /// <summary>Fired when someone chooses to forget one; absent, and the menu offers no removal.</summary>
    [Parameter]
    public EventCallback<string> OnRemove { get; set; }

    [Inject]
    private IJSRuntime Scripts { get; set; } = default!;

    [Inject]
    private Keyboard Keyboard { get; set; } = default!;

    [Inject]
    private IStringLocalizer<ClusterList> Text { get; set; } = default!;

    // Whether there is anything to open the menu to do.
    private bool HasMenu => OnEdit.HasDelegate || OnRemove.HasDelegate;

    // The lines of the menu, one for each action that is offered.
    private IReadOnlyList<PopupCell> MenuCells
    {
        get
        {
            PopupCell[] edit = OnEdit.HasDelegate
                ? [new PopupLine { Key = TheEdit, Label = Text["ClusterList_Edit"], Icon = "general/edit" }]
                : [];
            PopupCell[] removal = OnRemove.HasDelegate
                ? [new PopupLine { Key = TheRemoval, Label = Text["ClusterList_Remove"], Icon = "general/remove" }]
                : [];
            return [.. edit, .. removal];
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _module = await Scripts.InvokeAsync<IJSObjectReference>("import", Script);

            // Hands the list to the script, with whether it offers a menu.
            await _module.InvokeVoidAsync("keep", _list, HasMenu);
        }

        // Scrolled to the selected icon only when the selection has changed since it was last revealed,
        // so a click on a partly hidden icon does not move the list again on every render.
        string? active = Active;
        if (active == _revealed)
        {
            return;
        }
        _revealed = active;
        if (active != null && _module != null)
        {
            await _module.InvokeVoidAsync("reveal", _list);
        }
    }

    // The icon the list's active descendant points at - the one that is selected, or none when there is
    // nothing selected among those given.
    private string? Active
    {
        get
        {
            int index = IndexOfSelected();
            return index < 0 ? null : IdOf(index);
        }
    }

    // The id of the icon at that place in the list.
    private string IdOf(int index) => $"{_ids}-{index}";

    // Where the selected cluster is in the list; -1 if nothing is selected, or one not listed is.
    private int IndexOfSelected()
    {
        for (int index = 0; index < Contexts.Count; index++)
        {
            if (Contexts[index].Name == Selected)
            {
                return index;
            }
        }
        return -1;
    }

    // The arrow keys move the selection between the icons, the context menu key opens the menu beside
    // the selected one, and the Return key opens the selected cluster.
    private Task MoveAsync(KeyboardEventArgs key)
    {
        if (Contexts.Count == 0)
        {
            return Task.CompletedTask;
        }

        int current = IndexOfSelected();
        if (Keyboard.OpensTheMenu(key))
        {
            if (HasMenu && current >= 0)
            {
                _menu = (Contexts[current].Name, PopupOrigin.Beside(IdOf(current)));
            }
            return Task.CompletedTask;
        }
        if (key.Key == "Enter")
        {
            return current < 0 ? Task.CompletedTask : OpenAsync(Contexts[current].Name);
        }

        int last = Contexts.Count - 1;
        int? target = key.Key switch
        {
            "ArrowDown" => current < 0 ? 0 : Math.Min(current + 1, last),
            "ArrowUp" => current < 0 ? last : Math.Max(current - 1, 0),
            _ => null
        };
        return target is int index ? SelectAsync(Contexts[index].Name) : Task.CompletedTask;
    }

    private Task OpenTheMenuAsync(string name, MouseEventArgs pointer)
    {
        _menu = (name, PopupOrigin.At(pointer.ClientX, pointer.ClientY));
        return SelectAsync(name);
    }

    private async Task CloseTheMenuAsync()
    {
        if (_menu == null)
        {
            return;
        }
        _menu = null;

        // Back to where the keyboard left it, on the list - the menu steals it while it is open.
        await _list.FocusAsync();
    }

    private async Task ChooseAsync(string name, string key)
    {
        // Closed before the work it starts.
        await CloseTheMenuAsync();
        await (key == TheEdit ? OnEdit : OnRemove).InvokeAsync(name);
    }

    private Task SelectAsync(string name) => SelectedChanged.InvokeAsync(name);

    private Task OpenAsync(string name) => OnOpen.InvokeAsync(name);

    // Moves the keyboard's focus to the list.
    public ValueTask FocusAsync() => _list.FocusAsync();

    public async ValueTask DisposeAsync()
    {
        if (_module != null)
        {
            try
            {
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "cluster-list");
        builder.AddAttribute(2, "role", "listbox");
        builder.AddAttribute(3, "tabindex", "0");
        builder.AddAttribute(4, "aria-label", Label);
        builder.AddAttribute(5, "aria-activedescendant", Active);
        builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, MoveAsync));
        builder.AddAttribute(7, "b-kgzxpowb2g");
        builder.AddElementReferenceCapture(8, reference => _list = reference);
        for (int index = 0; index < Contexts.Count; index++)
        {
            ClusterContextView context = Contexts[index];
            builder.OpenComponent<ClusterListItem>(9);
            builder.AddComponentParameter(10, nameof(ClusterListItem.Context), context);
            builder.AddComponentParameter(11, nameof(ClusterListItem.Id), IdOf(index));
            builder.AddComponentParameter(12, nameof(ClusterListItem.Selected), context.Name == Selected);
            builder.AddComponentParameter(13, nameof(ClusterListItem.Connecting), context.Name == Connecting);
            builder.AddComponentParameter(14, nameof(ClusterListItem.OnSelect),
                EventCallback.Factory.Create(this, () => SelectAsync(context.Name)));
            builder.AddComponentParameter(15, nameof(ClusterListItem.OnOpen),
                EventCallback.Factory.Create(this, () => OpenAsync(context.Name)));
            builder.AddComponentParameter(16, nameof(ClusterListItem.OnMenu),
                HasMenu
                    ? EventCallback.Factory.Create<MouseEventArgs>(this, pointer => OpenTheMenuAsync(context.Name, pointer))
                    : default(EventCallback<MouseEventArgs>));
            builder.SetKey(context.Name);
            builder.CloseComponent();
        }
        builder.CloseElement();

        if (_menu is { } menu)
        {
            builder.OpenComponent<Popup>(17);
            builder.AddComponentParameter(18, "Cells", MenuCells);
            builder.AddComponentParameter(19, "Label", Text["ClusterList_Menu", menu.Name].Value);
            builder.AddComponentParameter(20, "Origin", menu.Origin);
            builder.AddComponentParameter(21, "OnChoose",
                EventCallback.Factory.Create<string>(this, key => ChooseAsync(menu.Name, key)));
            builder.AddComponentParameter(22, "OnClose", EventCallback.Factory.Create(this, CloseTheMenuAsync));
            builder.CloseComponent();
        }
    }
}
