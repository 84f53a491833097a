using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Tabs;

/// <summary>
/// Closes the tab it serves. It stays out of the tab order and takes the click itself, so a click on it is not a
/// click on the tab behind it.
/// </summary>
public sealed partial class TabClose : ComponentBase
{
    /// <summary>The close button's accessible name.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>Raised when the button is clicked.</summary>
    [Parameter]
    public EventCallback OnClose { get; set; }
}
