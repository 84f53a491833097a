using Jalronor.Sdk.Ui.Primitives.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Shell;

/// <summary>Button + popup for choosing the active namespace scope.</summary>
public sealed partial class NamespaceDropdown
{
    /// <summary>
    /// A fresh GUID per instance keeps the id unique, so the popup anchors beside this button only.
    /// </summary>
    private readonly String _id = $"namespace-dropdown-{Guid.NewGuid():N}";

    private HeaderDropdown? _trigger;
    private Boolean _open;

    // Focus is handed back to the trigger after the next render.
    #pragma warning disable S1450
    private Boolean _giveFocusBack;
    #pragma warning restore S1450

    /// <summary>Namespaces to choose from.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<String> Namespaces { get; set; }

    /// <summary>Selected namespace. Null is "All namespaces".</summary>
    [Parameter]
    public String? Selected { get; set; }

    /// <summary>Whether app works on partial namespace scope.</summary>
    [Parameter]
    public Boolean Partial { get; set; }

    /// <summary>Fired when user chooses namespace. Parameter is null if chosen "All".</summary>
    [Parameter]
    public EventCallback<String?> OnChoose { get; set; }

    /// <summary>
    /// Supplies the "All namespaces" text shown on the button when nothing is selected.
    /// </summary>
    [Inject]
    private IStringLocalizer<NamespaceDropdown> Text { get; set; } = default!;

    // Label.
    private String Label => Selected ?? Text["NamespaceDropdown_All"];

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(Boolean firstRender)
    {
        // Focus can only move once the trigger is rendered again; the flag is cleared before
        // awaiting so focus is given once.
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
    /// Null passes through unchanged and means "All namespaces"; the popup is closed before the
    /// parent is told.
    /// </summary>
    private Task ChooseAsync(String? name)
    {
        Close();
        return OnChoose.InvokeAsync(name);
    }

    private void Close()
    {
        _open = false;
        _giveFocusBack = true;
    }
}
