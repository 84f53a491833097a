using Jalronor.Sdk.Ui.Components.Editor;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Overlays;

/// <summary>
/// Shows what applying a manifest changes: the resource as the cluster holds it beside the manifest
/// to apply, with the refusal or warning the last try met, and asks to apply it.
/// </summary>
/// <param name="Applying">Holds the buttons while the apply is under way.</param>
/// <param name="OnApply">Applies the manifest.</param>
/// <param name="OnCancel">Closes the dialog.</param>
public sealed class ApplyPreviewDialog : ComponentBase
{
    [Parameter, EditorRequired]
    public required string Kind { get; set; }

    [Parameter, EditorRequired]
    public required string Name { get; set; }

    /// <summary>The resource as the cluster holds it; null or empty for one not created yet.</summary>
    [Parameter]
    public string? Before { get; set; }

    /// <summary>The resource as it will be once applied; null while it is still being worked out.</summary>
    [Parameter]
    public string? After { get; set; }

    /// <summary>The short form of the refusal the apply met; <see cref="RefusalMessage"/> holds the full text.</summary>
    [Parameter]
    public string? Refusal { get; set; }

    [Parameter]
    public string? RefusalMessage { get; set; }

    [Parameter]
    public string? RefusalDetail { get; set; }

    /// <summary>What to mind before applying; <see cref="WarningMessage"/> names the strings it was made of.</summary>
    [Parameter]
    public string? Warning { get; set; }

    [Parameter]
    public string? WarningMessage { get; set; }

    [Parameter]
    public bool Applying { get; set; }

    [Parameter]
    public EventCallback OnApply { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    [Inject]
    private IStringLocalizer<ApplyPreviewDialog> Text { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", (string)Text["ApplyPreviewDialog_Title", Kind, Name]);
        builder.AddComponentParameter(2, "Width", "60rem");
        builder.AddComponentParameter(3, "Busy", Applying);
        builder.AddComponentParameter(4, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderBody);
        builder.AddAttribute(6, "Buttons", (RenderFragment)RenderButtons);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        // The refusal comes first: it is why the last apply did not land.
        if (Refusal is not null)
        {
            builder.OpenComponent<Banner>(10);
            builder.AddComponentParameter(11, "data-message", "refusal");
            builder.AddComponentParameter(12, "Kind", BannerKind.Error);
            builder.AddComponentParameter(13, "Inline", true);
            builder.AddComponentParameter(14, "Text", Refusal);
            builder.AddComponentParameter(15, "Detail", RefusalDetail);
            builder.CloseComponent();
        }

        if (Warning is not null)
        {
            builder.OpenComponent<Banner>(20);
            builder.AddComponentParameter(21, "data-message", "warning");
            builder.AddComponentParameter(22, "Kind", BannerKind.Warning);
            builder.AddComponentParameter(23, "Inline", true);
            builder.AddComponentParameter(24, "Text", Warning);
            builder.CloseComponent();
        }

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "apply-preview");
        builder.AddAttribute(32, "aria-busy", After is null ? "true" : "false");
        // Until the change is worked out there is nothing to compare.
        if (After is not null)
        {
            builder.OpenComponent<CodeComparison>(33);
            builder.AddComponentParameter(34, "Before", Before ?? string.Empty);
            builder.AddComponentParameter(35, "After", After);
            builder.AddComponentParameter(36, "BeforeLabel", (string)Text["ApplyPreviewDialog_Cluster"]);
            builder.AddComponentParameter(37, "AfterLabel", (string)Text["ApplyPreviewDialog_Manifest"]);
            builder.AddComponentParameter(38, "Language", CodeLanguage.Yaml);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private void RenderButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(40);
        builder.AddComponentParameter(41, "data-action", "cancel");
        builder.AddComponentParameter(42, "Label", (string)Text["ApplyPreviewDialog_Cancel"]);
        builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create(this, OnCancel));
        builder.CloseComponent();

        builder.OpenComponent<Button>(44);
        builder.AddComponentParameter(45, "data-action", "apply");
        builder.AddComponentParameter(46, "Label", (string)Text["ApplyPreviewDialog_Apply"]);
        builder.AddComponentParameter(47, "Variant", ButtonVariant.Primary);
        builder.AddComponentParameter(48, "Busy", Applying);
        builder.AddComponentParameter(49, "Disabled", Applying || After is null);
        builder.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create(this, OnApply));
        builder.CloseComponent();
    }
}
