using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
/// The window header's project: its coloured initials and name, opening the list of projects to
/// switch to, ended by the line that closes the current one.
/// </summary>
public sealed class ProjectSwitcher : ComponentBase
{
    /// <summary>The key of the closing line; no project's key is empty.</summary>
    private const string Close = "";

    private static int _switchers;

    private readonly string _id = FormattableString.Invariant($"project-switcher-{Interlocked.Increment(ref _switchers)}");
    private bool _open;

    /// <summary>The current project's name, written on the button.</summary>
    [Parameter, EditorRequired]
    public required string Name { get; set; }

    [Parameter, EditorRequired]
    public required string Initials { get; set; }

    [Parameter]
    public ProjectColor Color { get; set; } = ProjectColor.None;

    /// <summary>What the list is called.</summary>
    [Parameter, EditorRequired]
    public required string Title { get; set; }

    [Parameter]
    public IReadOnlyList<ProjectSwitcherEntry> Projects { get; set; } = [];

    /// <summary>The key of the project ticked as current.</summary>
    [Parameter]
    public string? Current { get; set; }

    /// <summary>What the closing line says; without it, or without <see cref="OnCloseCurrent"/>, the list has none.</summary>
    [Parameter]
    public string? CloseLabel { get; set; }

    /// <summary>The key of the project chosen.</summary>
    [Parameter]
    public EventCallback<string> OnChoose { get; set; }

    [Parameter]
    public EventCallback OnCloseCurrent { get; set; }

    private IReadOnlyList<PopupCell> Cells
    {
        get
        {
            var cells = new List<PopupCell> { new PopupHeader { Text = Title } };
            cells.AddRange(Projects.Select(project => new PopupProject
            {
                Key = project.Key,
                Label = project.Name,
                Initials = project.Initials,
                Color = project.Color,
                Checked = project.Key == Current,
            }));

            if (CloseLabel is not null && OnCloseCurrent.HasDelegate)
            {
                cells.Add(new PopupSeparator());
                cells.Add(new PopupLine { Key = Close, Label = CloseLabel, Icon = "general/close" });
            }

            return cells;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ProjectDropdown>(0);
        builder.AddComponentParameter(1, nameof(ProjectDropdown.Id), _id);
        builder.AddComponentParameter(2, nameof(ProjectDropdown.Label), Name);
        builder.AddComponentParameter(3, nameof(ProjectDropdown.Initials), Initials);
        builder.AddComponentParameter(4, nameof(ProjectDropdown.Color), Color);
        builder.AddComponentParameter(5, nameof(ProjectDropdown.Expanded), _open);
        builder.AddComponentParameter(6, nameof(ProjectDropdown.OnClick), EventCallback.Factory.Create(this, () => _open = !_open));
        builder.CloseComponent();

        if (_open)
        {
            builder.OpenComponent<Popup>(7);
            builder.AddComponentParameter(8, nameof(Popup.Cells), Cells);
            builder.AddComponentParameter(9, nameof(Popup.Label), Title);
            builder.AddComponentParameter(10, nameof(Popup.Origin), PopupOrigin.Beside(_id));
            builder.AddComponentParameter(11, nameof(Popup.OnChoose), EventCallback.Factory.Create<string>(this, ChooseAsync));
            builder.AddComponentParameter(12, nameof(Popup.OnClose), EventCallback.Factory.Create(this, () => _open = false));
            builder.CloseComponent();
        }
    }

    private Task ChooseAsync(string key) => key == Close ? OnCloseCurrent.InvokeAsync() : OnChoose.InvokeAsync(key);
}
