using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Navigation;
using ZenvoMex.Contracts.Clusters;
using Microsoft.AspNetCore.Components;

namespace ZenvoMex.Ui.Components.Shell;

/// <summary>Button + popup for choosing the active cluster.</summary>
public sealed partial class ClusterDropdown
{
    /// <summary>
    /// A fresh GUID per instance keeps the id unique when several dropdowns render, so the popup
    /// anchors beside this button only.
    /// </summary>
    private readonly string _id = $"cluster-dropdown-{Guid.NewGuid():N}";

    private ProjectDropdown? _trigger;
    private Boolean _open;

    // Focus is handed back to the trigger after the next render.
    #pragma warning disable S1450
    private Boolean _giveFocusBack;
    #pragma warning restore S1450

    /// <summary>Name of the active cluster.</summary>
    [Parameter, EditorRequired]
    public required String Name { get; set; }

    /// <summary>Initials of cluster name, drawn to logo square.</summary>
    [Parameter, EditorRequired]
    public required String Initials { get; set; }

    /// <summary>Colour of cluster logo square.</summary>
    [Parameter, EditorRequired]
    public required ProjectColor Colour { get; set; }

    /// <summary>Cluster contexts to choose from.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<ClusterContextView> Contexts { get; set; }

    /// <summary>Fired when user chooses cluster. Parameter is context name.</summary>
    [Parameter]
    public EventCallback<String> OnChoose { get; set; }

    /// <summary>Fired when user asks to close cluster.</summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(Boolean firstRender)
    {
        // The trigger can only take focus once it is rendered again; the flag is cleared before
        // awaiting so a re-render during the await does not focus twice.
        if (_giveFocusBack && _trigger is not null)
        {
            _giveFocusBack = false;
            await _trigger.FocusAsync();
        }
    }

    private void Toggle()
    {
        if (_open)
        {
            Close();
        }
        else
        {
            _open = true;
        }
    }

    /// <summary>
    /// Closing first means the popup is gone and focus returns even if the parent's handler throws
    /// or re-renders slowly.
    /// </summary>
    private Task ChooseAsync(String name)
    {
        Close();
        return OnChoose.InvokeAsync(name);
    }

    private Task CloseClusterAsync()
    {
        Close();
        return OnClose.InvokeAsync();
    }

    /// <summary>
    /// Every way of closing, whether choose, close cluster, dismiss or toggle, goes through here so
    /// focus always returns to the button.
    /// </summary>
    private void Close()
    {
        _open = false;
        _giveFocusBack = true;
    }
}
