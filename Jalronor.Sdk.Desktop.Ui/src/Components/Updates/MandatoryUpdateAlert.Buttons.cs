using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Components.Updates;

public sealed partial class MandatoryUpdateAlert
{
    /// <summary>
    /// The alert cannot be dismissed: the one way on is the update, the one way out is quitting.
    /// </summary>
    private RenderFragment RenderButtons => builder =>
    {
        builder.OpenComponent<Button>(0);
        builder.AddComponentParameter(1, nameof(Button.Label), Text["MandatoryUpdateAlert_Quit"].Value);
        builder.AddComponentParameter(2, nameof(Button.OnClick), EventCallback.Factory.Create(this, Lifetime.Quit));
        builder.CloseComponent();

        builder.OpenComponent<Button>(3);
        builder.AddComponentParameter(4, nameof(Button.Label), LabelOfTheUpdate);
        builder.AddComponentParameter(5, nameof(Button.Variant), ButtonVariant.Primary);
        // While it downloads, pressing again would start a second download.
        builder.AddComponentParameter(6, nameof(Button.Disabled), Offered.Downloading);
        builder.AddComponentParameter(7, nameof(Button.OnClick), OnUpdate);
        builder.CloseComponent();
    };
}
