/*
 * Renders a modal alert dialog and ties it to a JavaScript module while it is shown. After the
 * first render it imports the module named by Dialog.TheModule, calls its hold function with the
 * captured panel, the instance id and the primary-button selector, and then fires OnHeld.
 * DisposeAsync reverses this by calling release with the same id and disposing the module. The
 * _disposed and _held flags keep the two paths consistent when disposal races the import. The
 * render tree builds the backdrop, an icon chosen by Kind, the title, optional text, child content
 * and checkbox, then the help button and the caller's buttons.
 */
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Overlays;

public sealed class Alert : ComponentBase, IAsyncDisposable
{
    const string TheMainButton = ".button-primary";
    /// <summary>
    /// Added as a valueless attribute on every element so that Blazor's scoped CSS for this
    /// component applies to it.
    /// </summary>
    const string Scope = "b-6fjqqg456y";
    /// <summary>
    /// Whitespace emitted as raw markup between the three top-level blocks inside the section.
    /// </summary>
    const string Gap = "\n        ";
    /// <summary>
    /// Unique per instance, so two alerts never share title or text ids, and the same value keys
    /// both hold and release in the script.
    /// </summary>
    readonly string _id = $"alert-{Guid.NewGuid():N}";
    ElementReference _panel;
    IJSObjectReference? _module;
    /// <summary>
    /// Set only once hold has been called, so dispose calls release only for an alert that was
    /// actually held.
    /// </summary>
    bool _held;
    bool _disposed;

    [Parameter, EditorRequired] public required AlertKind Kind { get; set; }

    [Parameter, EditorRequired] public required string Title { get; set; }

    [Parameter] public string? Text { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Parameter] public bool Wide { get; set; }

    [Parameter] public RenderFragment? Buttons { get; set; }

    [Parameter] public AlertCheckbox? DoNotAskAgain { get; set; }

    [Parameter] public EventCallback OnHelp { get; set; }

    [Parameter] public EventCallback OnCancel { get; set; }

    [Parameter] public EventCallback OnHeld { get; set; }

    [Inject] IJSRuntime Script { get; set; } = null!;

    [Inject] IStringLocalizer<Alert> Localized { get; set; } = null!;

    string TitleId => _id + "-title";
    string TextId => _id + "-text";

    /// <summary>
    /// Any Kind other than the four listed throws while rendering.
    /// </summary>
    string Glyph => Kind switch
    {
        AlertKind.Info => "status/informationDialog",
        AlertKind.Error => "status/errorDialog",
        AlertKind.Warning => "status/warningDialog",
        AlertKind.Question => "status/questionDialog",
        _ => throw new InvalidOperationException($"The kind {Kind} is not one an alert is drawn in."),
    };

    public async ValueTask DisposeAsync()
    {
        // Set before any await, so an import still in flight in OnAfterRenderAsync sees it and
        // disposes the module it receives instead of keeping it.
        _disposed = true;
        // A disconnected circuit ends interop quietly, and the finally clears _module so a second
        // dispose returns at once.
        try
        {
            if (_module is null) return;
            if (_held) await _module.InvokeVoidAsync("release", _id);
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        finally
        {
            _module = null;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Import and hold happen once per instance, and later renders leave the stored module
        // alone.
        if (!firstRender) return;

        var module = await Script.InvokeAsync<IJSObjectReference>("import",
            Dialog.TheModule);
        if (_disposed)
        {
            await module.DisposeAsync();
            return;
        }

        _module = module;
        _held = true;
        await _module.InvokeVoidAsync("hold", _panel, _id, null, TheMainButton);
        // Handlers run only after the hold call has returned.
        await OnHeld.InvokeAsync();
    }

    /// <summary>
    /// Escape invokes OnCancel, and every other key is ignored.
    /// </summary>
    Task PressAsync(KeyboardEventArgs pressed)
        => pressed.Key == "Escape" ? OnCancel.InvokeAsync() : Task.CompletedTask;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "alert-backdrop");
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PressAsync));
        // Keydowns stop at the backdrop, so Escape does not also reach handlers on elements
        // outside the alert.
        builder.AddEventStopPropagationAttribute(3, "onkeydown", true);
        builder.AddAttribute(4, Scope);

        builder.OpenElement(5, "section");
        builder.AddAttribute(6, "class", Wide ? "alert alert-wide" : "alert");
        builder.AddAttribute(7, "role", "alertdialog");
        builder.AddAttribute(8, "aria-modal", "true");
        builder.AddAttribute(9, "aria-labelledby", TitleId);
        // A null value makes Blazor omit the attribute, which matches the text paragraph that is
        // rendered only when Text is set.
        builder.AddAttribute(10, "aria-describedby", Text is null ? null : TextId);
        builder.AddAttribute(11, "tabindex", "-1");
        builder.AddAttribute(12, Scope);
        builder.AddElementReferenceCapture(13, panel => _panel = panel);

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "alert-type");
        builder.AddAttribute(16, Scope);
        builder.OpenComponent<Icon>(17);
        builder.AddComponentParameter(18, "Name", Glyph);
        builder.AddComponentParameter(19, "Size", IconSize.Large);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(20, Gap);

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "alert-message");
        builder.AddAttribute(23, Scope);
        builder.OpenElement(24, "h2");
        builder.AddAttribute(25, "class", "alert-title");
        builder.AddAttribute(26, "id", TitleId);
        builder.AddAttribute(27, Scope);
        builder.AddContent(28, Title);
        builder.CloseElement();
        // Sequence numbers inside conditional blocks stay fixed so that diffing can match elements
        // whether or not the block is present.
        if (Text is not null)
        {
            builder.OpenElement(29, "p");
            builder.AddAttribute(30, "class", "alert-text");
            builder.AddAttribute(31, "id", TextId);
            builder.AddAttribute(32, Scope);
            builder.AddContent(33, Text);
            builder.CloseElement();
        }
        builder.AddContent(34, ChildContent);
        if (DoNotAskAgain is { } box)
        {
            builder.OpenComponent<Checkbox>(35);
            // A null Label falls back to the localized text.
            builder.AddComponentParameter(36, "Label", box.Label ?? Localized["Alert_DoNotAskAgain"]);
            builder.AddComponentParameter(37, "Checked", box.Checked);
            // Created with this component as the receiver, so the alert rerenders after the
            // callback runs.
            builder.AddComponentParameter(38, "CheckedChanged", EventCallback.Factory.Create<bool>(this, box.CheckedChanged));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(39, Gap);

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "alert-bottom");
        builder.AddAttribute(42, Scope);
        // The help button appears only when a handler is bound to OnHelp.
        if (OnHelp.HasDelegate)
        {
            builder.OpenComponent<Help>(43);
            builder.AddComponentParameter(44, "Label", (string)Localized["Alert_Help"]);
            builder.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create(this, OnHelp));
            builder.CloseComponent();
        }
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "alert-buttons");
        builder.AddAttribute(48, Scope);
        builder.AddContent(49, Buttons);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
