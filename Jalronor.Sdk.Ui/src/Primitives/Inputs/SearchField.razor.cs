using System.Linq;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>
/// Works both controlled and uncontrolled: each handler writes the new value locally before raising
/// the change, so the field and toggles update even when no owner echoes the value back.
/// </summary>
public sealed class SearchField : ComponentBase
{
    private const string Scope = "b-glakfw317i";

    /// <summary>The query in the field.</summary>
    [Parameter] public string? Value { get; set; }

    /// <summary>Raised as the query changes.</summary>
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    /// <summary>What the field is called for whoever cannot see it.</summary>
    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>The muted text while the field is empty.</summary>
    [Parameter] public string? Placeholder { get; set; }

    /// <summary>Where the field sits.</summary>
    [Parameter] public SearchFieldVariant Variant { get; set; }

    /// <summary>Whether the query matches case.</summary>
    [Parameter] public bool MatchCase { get; set; }

    /// <summary>Raised when match case is toggled; its toggle shows only when wired.</summary>
    [Parameter] public EventCallback<bool> MatchCaseChanged { get; set; }

    /// <summary>Whether the query is a regular expression.</summary>
    [Parameter] public bool Regex { get; set; }

    /// <summary>Raised when the regular expression option is toggled; its toggle shows only when wired.</summary>
    [Parameter] public EventCallback<bool> RegexChanged { get; set; }

    /// <summary>Whether replacing keeps the case.</summary>
    [Parameter] public bool PreserveCase { get; set; }

    /// <summary>Raised when preserve case is toggled; its toggle shows only when wired.</summary>
    [Parameter] public EventCallback<bool> PreserveCaseChanged { get; set; }

    /// <summary>Whether the query is marked as invalid.</summary>
    [Parameter] public bool Invalid { get; set; }

    /// <summary>The id of the list the field controls.</summary>
    [Parameter] public string? ListId { get; set; }

    /// <summary>The id of the list's active option.</summary>
    [Parameter] public string? ActiveOptionId { get; set; }

    /// <summary>Raised for every key pressed in the field.</summary>
    [Parameter] public EventCallback<KeyboardEventArgs> OnKeyDown { get; set; }

    [Inject] private IStringLocalizer<SearchField> Text { get; set; } = null!;

    private ElementReference _input;

    /// <summary>
    /// Joins only the states that apply; with neither, the outer class ends in a trailing space.
    /// </summary>
    private string States => string.Join(' ', new[]
    {
        Variant is SearchFieldVariant.Toolbar ? "search-field-toolbar" : null,
        Invalid ? "search-field-invalid" : null,
    }.OfType<string>());

    /// <summary>The actions are offered once the field says something or any option is wired.</summary>
    private bool HasActions => !string.IsNullOrEmpty(Value)
        || MatchCaseChanged.HasDelegate
        || RegexChanged.HasDelegate
        || PreserveCaseChanged.HasDelegate;

    /// <summary>Puts the pointer in the field.</summary>
    public ValueTask FocusAsync() => _input.FocusAsync();

    private Task TypeAsync(ChangeEventArgs change)
    {
        // A non-string input value becomes empty rather than null, so ValueChanged never receives
        // null from typing.
        Value = change.Value as string ?? string.Empty;
        return ValueChanged.InvokeAsync(Value);
    }

    /// <summary>An owner's key handler takes every key; otherwise Escape empties the query.</summary>
    private Task KeyAsync(KeyboardEventArgs key) => key.Key switch
    {
        _ when OnKeyDown.HasDelegate => OnKeyDown.InvokeAsync(key),
        "Escape" when !string.IsNullOrEmpty(Value) => EmptyAsync(),
        _ => Task.CompletedTask,
    };

    private Task ToggleMatchCaseAsync()
    {
        MatchCase = !MatchCase;
        return MatchCaseChanged.InvokeAsync(MatchCase);
    }

    private Task ToggleRegexAsync()
    {
        Regex = !Regex;
        return RegexChanged.InvokeAsync(Regex);
    }

    private Task TogglePreserveCaseAsync()
    {
        PreserveCase = !PreserveCase;
        return PreserveCaseChanged.InvokeAsync(PreserveCase);
    }

    /// <summary>Empties the field and puts the pointer back in it.</summary>
    private async Task ClearAsync()
    {
        // Focus follows the clear, because the clear button is unfocusable and the click would
        // otherwise leave the pointer nowhere.
        await EmptyAsync();
        await _input.FocusAsync();
    }

    private Task EmptyAsync()
    {
        Value = string.Empty;
        return ValueChanged.InvokeAsync(Value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "search-field " + States);
        builder.AddAttribute(2, Scope);

        builder.OpenComponent<Icon>(3);
        builder.AddComponentParameter(4, "Name", "general/search");
        builder.CloseComponent();

        builder.AddMarkupContent(5, "\n    ");

        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "class", "search-field-input");
        builder.AddAttribute(8, "type", "text");
        builder.AddAttribute(9, "value", Value);
        builder.AddAttribute(10, "placeholder", Placeholder);
        builder.AddAttribute(11, "aria-label", Label);
        builder.AddAttribute(12, "aria-invalid", Invalid ? "true" : null);
        builder.AddAttribute(13, "aria-controls", ListId);
        builder.AddAttribute(14, "aria-activedescendant", ActiveOptionId);
        builder.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, TypeAsync));
        // As a bound value does: what the browser typed counts as drawn, so a render that lags
        // behind fast typing does not write an older query back into the field.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(16, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        builder.AddAttribute(17, Scope);
        // The captured reference is set only after the first render, so FocusAsync before then has
        // no element to use.
        builder.AddElementReferenceCapture(18, reference => _input = reference);
        builder.CloseElement();

        // The actions span is left out entirely when there is nothing to show in it.
        if (HasActions)
        {
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "search-field-actions");
            builder.AddAttribute(21, Scope);

            if (!string.IsNullOrEmpty(Value))
            {
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "type", "button");
                builder.AddAttribute(24, "class", "search-field-clear");
                // Kept out of the tab order; the keyboard way to clear is Escape in the field.
                builder.AddAttribute(25, "tabindex", "-1");
                builder.AddAttribute(26, "aria-label", Text["SearchField_Clear"].Value);
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAsync));
                builder.AddAttribute(28, Scope);

                // Two icons are rendered together and styling picks between the resting and
                // hovered one.
                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "class", "search-field-clear-rest");
                builder.AddAttribute(31, Scope);
                builder.OpenComponent<Icon>(32);
                builder.AddComponentParameter(33, "Name", "general/closeSmall");
                builder.CloseComponent();
                builder.CloseElement();

                builder.AddMarkupContent(34, "\n                    ");

                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "search-field-clear-hovered");
                builder.AddAttribute(37, Scope);
                builder.OpenComponent<Icon>(38);
                builder.AddComponentParameter(39, "Name", "general/closeSmallHovered");
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            // Each toggle appears only when its change callback is wired, matching HasActions.
            if (MatchCaseChanged.HasDelegate)
            {
                builder.AddContent(40, Option("matchCase", "inline/matchCase", Text["SearchField_MatchCase"].Value, MatchCase, ToggleMatchCaseAsync));
            }

            if (RegexChanged.HasDelegate)
            {
                builder.AddContent(41, Option("regex", "inline/regex", Text["SearchField_Regex"].Value, Regex, ToggleRegexAsync));
            }

            if (PreserveCaseChanged.HasDelegate)
            {
                builder.AddContent(42, Option("preserveCase", "inline/preserveCase", Text["SearchField_PreserveCase"].Value, PreserveCase, TogglePreserveCaseAsync));
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>One option toggle, with its name in a tooltip.</summary>
    private RenderFragment Option(string option, string glyph, string label, bool on, Func<Task> toggle) => builder =>
    {
        builder.OpenComponent<Tooltip>(43);
        builder.AddComponentParameter(44, "Text", label);
        builder.AddComponentParameter(45, "Placement", TooltipPlacement.BelowEnd);
        // The tooltip hands back its own description id, which the button links through
        // aria-describedby.
        builder.AddAttribute(46, "ChildContent", (RenderFragment<TooltipTarget>)(target => content =>
        {
            content.OpenElement(47, "button");
            content.AddAttribute(48, "type", "button");
            content.AddAttribute(49, "class", "search-field-option " + (on ? "search-field-option-selected" : null));
            content.AddAttribute(50, "data-option", option);
            content.AddAttribute(51, "aria-label", label);
            content.AddAttribute(52, "aria-pressed", on ? "true" : "false");
            content.AddAttribute(53, "aria-describedby", target.DescribedBy);
            content.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggle));
            content.AddAttribute(55, Scope);
            content.OpenComponent<Icon>(56);
            content.AddComponentParameter(57, "Name", glyph);
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
    };
}
