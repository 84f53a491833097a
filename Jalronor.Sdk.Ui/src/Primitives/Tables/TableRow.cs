using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Ui.Primitives.Tables;

/// <summary>A row within a table, laid out as the header row sits above its body.</summary>
public sealed class TableRow : ComponentBase
{
    /// <summary>
    /// Name of the cascading value that tells cells inside this row whether they sit in a header
    /// row.
    /// </summary>
    internal const string HeaderOfTheRow = "Jalronor.Sdk.Ui.TableRow.Header";

    /// <summary>Marks every cell in it as a header cell.</summary>
    [Parameter] public bool Header { get; set; }

    [Parameter] public bool Selected { get; set; }

    /// <summary>Styles the row as one the user cannot act on.</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Whether the row reports its selection through <c>aria-selected</c>; header rows never do.
    /// </summary>
    [Parameter] public bool Selectable { get; set; } = true;

    [Parameter] public string? Class { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object?>? AdditionalAttributes { get; set; }

    // Attributes the row writes itself, each keyed to the parameter that sets it.
    private static readonly Dictionary<string, string> Named = new(StringComparer.OrdinalIgnoreCase)
    {
        ["aria-selected"] = nameof(Selected),
        ["role"] = nameof(Header),
    };

    /// <summary>Rejects attributes that would clash with the ones the row writes from its parameters.</summary>
    protected override void OnParametersSet()
    {
        // Runs on every parameter set, so a clashing attribute throws on the first render that
        // passes it.
        if (AdditionalAttributes is not null)
        {
            foreach (var key in AdditionalAttributes.Keys)
            {
                // The lookup ignores case, so "ARIA-SELECTED" or "Role" is rejected just like the
                // lower-case key.
                if (Named.TryGetValue(key, out var parameter))
                    throw new InvalidOperationException(
                        $"A row of a table was given the attribute '{key}', which it writes itself from its parameter {parameter}.");
            }
        }
    }

    /// <summary>
    /// Unset flags and a null or blank Class drop out; a header row with Class "wide" gives
    /// "table-row table-header wide".
    /// </summary>
    private string Classes =>
        string.Join(' ', new[] {
            "table-row",
            Header     ? "table-header" : null,
            Selected   ? "table-row-selected" : null,
            Disabled   ? "table-row-disabled" : null,
            Class
        }.Where(each => !string.IsNullOrWhiteSpace(each)));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Captured attributes go first so the class, role and aria-selected written after them
        // take precedence.
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddAttribute(2, "class", Classes);

        builder.AddAttribute(3, "role", "row");
        // A null value leaves aria-selected off entirely, so header rows and rows with Selectable
        // false never announce a selection state.
        builder.AddAttribute(4, "aria-selected", Header || !Selectable ? null : Selected ? "true" : "false");

        builder.OpenComponent<CascadingValue<bool>>(5);
        builder.AddComponentParameter(6, nameof(CascadingValue<bool>.Name), HeaderOfTheRow);
        builder.AddComponentParameter(7, nameof(CascadingValue<bool>.Value), Header);
        // The wrapping fragment keeps ChildContent inside the cascade, which is how cells learn
        // the row's Header state.
        builder.AddComponentParameter(8, nameof(CascadingValue<bool>.ChildContent), (RenderFragment)(inner => inner.AddContent(9, ChildContent)));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
