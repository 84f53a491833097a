/*
 * Renders a row of buttons that act as one radio group. A click or an arrow key asks the owner to
 * change Value through ValueChanged rather than changing it here. An arrow move records its
 * target, and once the owner re-renders with that Value, the after-render step focuses the
 * matching button through the captured element references. Only one button is in the tab order at
 * a time: the open one, or the first enabled option while nothing is open.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Ui.Primitives.Inputs;

public sealed class SegmentedControl : ComponentBase
{
    private const string Scope = "b-fjoyl5ybur";

    /// <summary>What the control offers, in the order it lays them out.</summary>
    [Parameter, EditorRequired] public required IReadOnlyList<SegmentedOption> Options { get; set; }

    /// <summary>The open value, or none of them.</summary>
    [Parameter] public string? Value { get; set; }

    /// <summary>Raised when the pressed choice changes; null when none is pressed.</summary>
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }

    /// <summary>What the group is called for whoever cannot see it.</summary>
    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>The id the open choice carries, for a label built around the control.</summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>Whether every segment is disabled; nothing answers presses.</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>Whether pressing the open segment clears it.</summary>
    [Parameter] public bool Clearable { get; set; }

    /// <summary>
    /// Element references keyed by option value and refilled on every render. Options that share a
    /// value share one entry, the last one captured.
    /// </summary>
    private readonly Dictionary<string, ElementReference> _segments = new();
    /// <summary>
    /// The value an arrow key moved to, kept until a render where Value matches it. It is cleared
    /// once focus has moved.
    /// </summary>
    private string? _focus;

    /// <summary>Where tab lands: on the open segment, or on the first available one while nothing is open.</summary>
    private int Reachable
    {
        get
        {
            int index = IndexOf(Value);

            // With options A, B (disabled) and C, a null Value gives 0 and a Value of "C" gives 2.
            // With nothing open and every option disabled, the result is -1, so no button gets
            // tabindex 0.
            return index < 0 ? FirstAvailable() : index;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus waits until Value has caught up, so it lands on the button the owner actually
        // opened. If the owner keeps another value, _focus stays set for a later render.
        if (_focus is string value
            && value == Value
            && _segments.TryGetValue(value, out var reference))
        {
            _focus = null;

            await reference.FocusAsync();
        }
    }

    private int IndexOf(string? value)
    {
        for (int i = 0; i < Options.Count; i++)
        {
            if (Options[i].Value == value)
            {
                return i;
            }
        }

        return -1;
    }

    private int FirstAvailable()
    {
        for (int i = 0; i < Options.Count; i++)
        {
            if (!Options[i].Disabled)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Value is never assigned here; the owner must pass the new value back. Pressing the open
    /// segment sends null only when Clearable and otherwise does nothing.
    /// </summary>
    private Task PressAsync(SegmentedOption option)
    {
        if (Disabled || option.Disabled)
        {
            return Task.CompletedTask;
        }

        if (option.Value == Value)
        {
            return Clearable
                ? ValueChanged.InvokeAsync(null)
                : Task.CompletedTask;
        }

        return ValueChanged.InvokeAsync(option.Value);
    }

    /// <summary>Arrows move through the choices, wrapping at both ends, the press rides along.</summary>
    private Task MoveAsync(KeyboardEventArgs key)
    {
        var step = key.Key switch
        {
            "ArrowLeft" or "ArrowUp" => -1,
            "ArrowRight" or "ArrowDown" => 1,
            _ => 0
        };

        if (step == 0 || Disabled)
        {
            return Task.CompletedTask;
        }

        var at = IndexOf(Value);
        // With no open value, the first enabled option is taken whichever arrow was pressed.
        var to = at < 0 ? FirstAvailable() : NextAvailable(at, step);

        if (to < 0)
        {
            return Task.CompletedTask;
        }

        _focus = Options[to].Value;

        return ValueChanged.InvokeAsync(Options[to].Value);
    }

    private int NextAvailable(int at, int step)
    {
        for (int offset = 1; offset < Options.Count; offset++)
        {
            // C# % keeps the sign of the left side, so adding Count and taking % again wraps
            // negatives. With 4 options, at 0 and step -1, offset 1 gives (-1 % 4 + 4) % 4 = 3.
            // Offsets stop at Count - 1, so the start index is never returned, and -1 means every
            // other option is disabled.
            var candidate = (((at + step * offset) % Options.Count) + Options.Count) % Options.Count;

            if (!Options[candidate].Disabled)
            {
                return candidate;
            }
        }

        return -1;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "segmented-control " + (Disabled ? "segmented-control-disabled" : null));
        builder.AddAttribute(2, "role", "radiogroup");
        builder.AddAttribute(3, "aria-label", Label);
        builder.AddAttribute(4, "aria-disabled", Disabled ? "true" : null);
        builder.AddAttribute(5, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, MoveAsync));
        builder.AddAttribute(6, Scope);

        for (int i = 0; i < Options.Count; i++)
        {
            var option = Options[i];
            var selected = option.Value == Value;

            builder.OpenElement(7, "button");
            // Only the open button carries Id, so a label built around the control points at the
            // current choice. With nothing open, no button carries it.
            builder.AddAttribute(8, "id", selected ? Id : null);
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "segmented-button " + (selected ? "segmented-selected" : null));
            builder.AddAttribute(11, "role", "radio");
            builder.AddAttribute(12, "aria-label", option.Label);
            builder.AddAttribute(13, "aria-checked", selected ? "true" : "false");
            // One button takes 0 and the rest take -1, so Tab enters the group once and the
            // container's arrow handler moves within it.
            builder.AddAttribute(14, "tabindex", i == Reachable ? 0 : -1);
            builder.AddAttribute(15, "disabled", Disabled || option.Disabled);
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PressAsync(option)));
            builder.AddAttribute(17, Scope);
            builder.SetKey(option.Value);
            builder.AddElementReferenceCapture(18, reference => _segments[option.Value] = reference);
            builder.AddContent(19, option.Label);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
