using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Ui.Components.Editor;

/// <summary>The count of a document's errors and warnings, with the arrows that step to the previous and next of them.</summary>
public sealed partial class InspectionWidget
{
    [Parameter] public int Errors { get; set; }
    [Parameter] public int Warnings { get; set; }
    [Parameter] public EventCallback OnPrevious { get; set; }
    [Parameter] public EventCallback OnNext { get; set; }
    [Inject] private IStringLocalizer<InspectionWidget> Text { get; set; } = null!;
}
