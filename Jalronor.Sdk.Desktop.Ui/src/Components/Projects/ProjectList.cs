using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Projects;

/// <summary>
/// The projects the desktop knows about, as a list box under their shelves' headings, one badge per project. A click
/// selects a project; a double-click or the Return key opens it. The list takes the keyboard's focus and keeps an
/// active descendant on the selected project, so the arrow keys move between them. A project's menu opens from its
/// more button, the right button or the context menu key. The project being opened is shown busy, with a way to
/// cancel it.
/// </summary>
public sealed class ProjectList : ComponentBase
{
    // The prefix of the ids given to the rows, which the active descendant and the menus point at.
    private readonly string _ids = $"project-{Guid.NewGuid():N}";

    private ElementReference _list;

    /// <summary>The accessible name of the list. Required.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>The shelves' headings and the projects, in the order they are shown. Required.</summary>
    [Parameter, EditorRequired]
    public required ProjectListLines Lines { get; set; }

    /// <summary>The selected project, if any.</summary>
    [Parameter]
    public ProjectListSelection? Selected { get; set; }

    [Parameter]
    public EventCallback<ProjectListSelection> SelectedChanged { get; set; }

    /// <summary>The id of the project being opened, which is shown busy.</summary>
    [Parameter]
    public string? BusyProject { get; set; }

    /// <summary>What the busy project says it is doing.</summary>
    [Parameter]
    public string? BusyText { get; set; }

    /// <summary>True while the opening waits for a sign-in in the browser.</summary>
    [Parameter]
    public bool BusyInBrowser { get; set; }

    /// <summary>Whom the browser's sign-in is with.</summary>
    [Parameter]
    public string? BusyBrowserProvider { get; set; }

    /// <summary>Fired when someone cancels the opening of the busy project.</summary>
    [Parameter]
    public EventCallback<ProjectEntry> OnCancelBusy { get; set; }

    [Parameter]
    public EventCallback<ProjectEntry> OnOpen { get; set; }

    /// <summary>Fired by a row's more button, the menu to open beside it.</summary>
    [Parameter]
    public EventCallback<ProjectMenuRequest> OnMore { get; set; }

    /// <summary>Fired by the right button or the context menu key, the menu to open at the pointer or the row.</summary>
    [Parameter]
    public EventCallback<ProjectMenuRequest> OnContextMenu { get; set; }

    [Inject]
    private Keyboard Keyboard { get; set; } = default!;

    [Inject]
    private IStringLocalizer<ProjectList> Text { get; set; } = default!;

    /// <summary>The list element, which a menu opened from it gives the focus back to.</summary>
    public ElementReference Element => _list;

    /// <summary>Moves the keyboard's focus to the list.</summary>
    public ValueTask FocusAsync() => _list.FocusAsync();

    private IReadOnlyList<ProjectEntry> Projects => Lines.Projects.ToList();

    private string? SelectedId => Lines.Resolve(Selected)?.Project;

    // By place rather than by the project's id, which may hold what an element id cannot.
    private string IdOf(ProjectEntry project) => $"{_ids}-{Projects.ToList().FindIndex(each => each.Id == project.Id)}";

    private string? Active => Projects.FirstOrDefault(project => project.Id == SelectedId) is { } selected ? IdOf(selected) : null;

    private Task SelectAsync(ProjectEntry project) => SelectedChanged.InvokeAsync(ProjectListSelection.OfProject(project.Id));

    // The arrow keys move the selection, Return opens the selected project and the context menu key opens its menu.
    private Task PressAsync(KeyboardEventArgs key)
    {
        var projects = Projects;
        if (projects.Count == 0) return Task.CompletedTask;

        var current = projects.ToList().FindIndex(project => project.Id == SelectedId);
        if (Keyboard.OpensTheMenu(key))
        {
            return current < 0
                ? Task.CompletedTask
                : OnContextMenu.InvokeAsync(new() { Project = projects[current], Origin = PopupOrigin.Beside(IdOf(projects[current])) });
        }

        if (key.Key == "Enter") return current < 0 ? Task.CompletedTask : OnOpen.InvokeAsync(projects[current]);

        var last = projects.Count - 1;
        int? target = key.Key switch
        {
            "ArrowDown" => current < 0 ? 0 : Math.Min(current + 1, last),
            "ArrowUp" => current < 0 ? last : Math.Max(current - 1, 0),
            "Home" => 0,
            "End" => last,
            _ => null,
        };
        return target is { } index ? SelectAsync(projects[index]) : Task.CompletedTask;
    }

    private async Task MenuAtAsync(ProjectEntry project, MouseEventArgs pointer)
    {
        await SelectAsync(project);
        await OnContextMenu.InvokeAsync(new() { Project = project, Origin = PopupOrigin.At(pointer.ClientX, pointer.ClientY) });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "project-list");
        builder.AddAttribute(2, "role", "listbox");
        builder.AddAttribute(3, "tabindex", "0");
        builder.AddAttribute(4, "aria-label", Label);
        builder.AddAttribute(5, "aria-activedescendant", Active);
        builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PressAsync));
        builder.AddElementReferenceCapture(7, reference => _list = reference);

        foreach (var line in Lines.Lines)
        {
            if (line.Project is not { } project)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "project-list-shelf");
                builder.AddAttribute(10, "role", "presentation");
                builder.AddContent(11, line.Shelf);
                builder.CloseElement();
                continue;
            }

            var selected = project.Id == SelectedId;
            var busy = project.Id == BusyProject;
            builder.OpenElement(12, "div");
            builder.SetKey(project.Id);
            builder.AddAttribute(13, "id", IdOf(project));
            builder.AddAttribute(14, "class", "project-list-item" + (selected ? " project-list-item-selected" : null) + (line.Shelf is null ? null : " project-list-item-shelved"));
            builder.AddAttribute(15, "role", "option");
            builder.AddAttribute(16, "aria-selected", selected ? "true" : "false");
            builder.AddAttribute(17, "aria-busy", busy ? "true" : null);
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(project)));
            builder.AddAttribute(19, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpen.InvokeAsync(project)));
            builder.AddAttribute(20, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, pointer => MenuAtAsync(project, pointer)));
            builder.AddEventPreventDefaultAttribute(21, "oncontextmenu", OnContextMenu.HasDelegate);

            builder.OpenComponent<ProjectIcon>(22);
            builder.AddComponentParameter(23, nameof(ProjectIcon.Initials), project.Initials);
            // The badge's palette and the kit's colours share their names.
            builder.AddComponentParameter(24, nameof(ProjectIcon.Color), Enum.Parse<ProjectColor>(project.Color.ToString()));
            builder.CloseComponent();

            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "project-list-item-lines");
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "project-list-item-name");
            builder.AddContent(29, project.Name);
            builder.CloseElement();
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "project-list-item-detail");
            builder.AddContent(32, busy ? BusyInBrowser ? Text["ProjectList_InBrowser", BusyBrowserProvider ?? string.Empty].Value : BusyText : project.Detail);
            builder.CloseElement();
            builder.CloseElement();

            if (busy)
            {
                builder.OpenComponent<Loader>(33);
                builder.CloseComponent();
                builder.OpenComponent<Link>(34);
                builder.AddComponentParameter(35, nameof(Link.Label), Text["ProjectList_Cancel"].Value);
                builder.AddComponentParameter(36, nameof(Link.OnClick), EventCallback.Factory.Create(this, () => OnCancelBusy.InvokeAsync(project)));
                builder.CloseComponent();
            }
            else if (OnMore.HasDelegate)
            {
                // The menu opens beside this anchor, so each row's button has one of its own.
                var more = IdOf(project) + "-more";
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "id", more);
                builder.AddAttribute(39, "class", "project-list-item-more");
                // Enter on the button opens its menu only, not the selected project as well.
                builder.AddEventStopPropagationAttribute(44, "onkeydown", true);
                builder.OpenComponent<ToolbarButton>(40);
                builder.AddComponentParameter(41, nameof(ToolbarButton.Icon), "general/moreVertical");
                builder.AddComponentParameter(42, nameof(ToolbarButton.Label), Text["ProjectList_More", project.Name].Value);
                builder.AddComponentParameter(43, nameof(ToolbarButton.OnClick), EventCallback.Factory.Create(this,
                    () => OnMore.InvokeAsync(new() { Project = project, Origin = PopupOrigin.Beside(more) })));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
