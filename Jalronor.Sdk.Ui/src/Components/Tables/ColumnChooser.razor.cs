using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Ui.Components.Tables;

/// <summary>
/// Lets the user choose which of a listing's <see cref="Columns" /> are shown.
/// While any column is hidden, a hint counting them opens a menu holding a
/// search field and a box to tick for each hideable column, plus lines to
/// hide the current column and to show every column again.
/// </summary>
public sealed class ColumnChooser : ComponentBase
{
    // Reserved keys of the menu's lines. The two actions are read straight
    // off the clicked line's own key; a column's line carries the column's
    // key behind its own prefix, so the kinds can never meet.
    private const string TheHiding = "hide";
    /// <summary>
    /// The menu reports the clicked line's key, and ChooseAsync tells the two actions apart from
    /// column lines by this exact text.
    /// </summary>
    private const string TheShowing = "show-all";
    /// <summary>
    /// ChooseAsync strips exactly this prefix to recover the column's key, so a column keyed "hide"
    /// or "show-all" still arrives as a toggle.
    /// </summary>
    private const string TheColumn = "column:";

    /// <summary>
    /// Unique per instance so several choosers on one page each anchor their menu beside their own
    /// hint.
    /// </summary>
    private readonly string _hintId = $"column-chooser-{Guid.NewGuid():N}";
    private string _search = string.Empty;
    private ElementReference _hint;
    private PopupOrigin? _origin;
    private string? _column;
    private bool _fromTheHint;

    /// <summary>
    /// The columns the chooser offers, in their order. Required: without the
    /// table's own columns there is nothing to choose between.
    /// </summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<ChooserColumn> Columns { get; set; }

    /// <summary>
    /// Columns the listing does not hold here, listed in the menu as unavailable, with where they
    /// are shown.
    /// </summary>
    [Parameter]
    public IReadOnlyList<ElsewhereColumn> Elsewhere { get; set; } = [];

    /// <summary>
    /// The keys of the columns the user has chosen to hide: what the hint's
    /// count and every box in the menu are read from.
    /// </summary>
    [Parameter]
    public IReadOnlySet<string> Hidden { get; set; } =
        new HashSet<string>(StringComparer.Ordinal);

    /// <summary>
    /// Raised with the new set of hidden columns after each choice made in
    /// the menu, ready to store and pass back into <see cref="Hidden" />.
    /// </summary>
    [Parameter]
    public EventCallback<IReadOnlySet<string>> HiddenChanged { get; set; }

    /// <summary>
    /// The element handed to the menu as its trigger. Null - the default -
    /// hands over the hint when the menu was opened from it, and nothing
    /// otherwise.
    /// </summary>
    [Parameter]
    public ElementReference? Owner { get; set; }

    /// <summary>
    /// The words the hint, the menu and its actions speak.
    /// </summary>
    [Inject]
    private IStringLocalizer<ColumnChooser> Text { get; set; } = default!;

    /// <summary>
    /// How many of the columns are hidden, read live so the hint always tells
    /// the truth about the set it was last handed.
    /// </summary>
    private int HiddenCount => Columns.Count(column => Hidden.Contains(column.Key));

    // How many of the columns are visible, hideable or not.
    private int ShownCount => Columns.Count - HiddenCount;

    /// <summary>
    /// A separate key for one, so languages can phrase the singular on its own.
    /// </summary>
    private string HintText => HiddenCount == 1
        ? Text["ColumnChooser_HiddenOne"]
        : Text["ColumnChooser_Hidden", HiddenCount];

    /// <summary>
    /// The menu's cells: a search field, the line to hide the current column
    /// when it is hideable and still shown, a ticked or unticked box for each
    /// hideable column whose label contains the search, and a line to show
    /// every column again while any is hidden. When at most one column is
    /// left visible, the lines that would hide it are marked unavailable.
    /// </summary>
    private IReadOnlyList<PopupCell> Cells
    {
        get
        {
            var searched = new PopupSearch { Placeholder = Text["ColumnChooser_Search"] };

            // The last visible column cannot be hidden, and the lines that
            // would hide it say why.
            string? exempt = ShownCount <= 1 ? Text["ColumnChooser_LastShown"].Value : null;
            // _column may name a key not in Columns; then there is no current column and no hide
            // line.
            ChooserColumn? current = _column is null
                ? null
                : Columns.FirstOrDefault(column => column.Key == _column);

            var items = new List<PopupCell> { searched };

            if (current is { Hideable: true } && !Hidden.Contains(current.Key))
            {
                items.Add(new PopupLine
                {
                    Key = TheHiding,
                    Label = Text["ColumnChooser_Hide", current.Label],
                    Unavailable = exempt
                });
                items.Add(new PopupSeparator());
            }

            foreach (var column in Columns
                .Where(column => column.Hideable && column.Label.Contains(_search, StringComparison.OrdinalIgnoreCase)))
            {
                bool visible = !Hidden.Contains(column.Key);

                items.Add(new PopupLine
                {
                    Key = TheColumn + column.Key,
                    Label = column.Label,
                    Checked = visible,
                    Unavailable = visible ? exempt : null
                });
            }

            foreach (var column in Elsewhere
                .Where(column => column.Label.Contains(_search, StringComparison.OrdinalIgnoreCase)))
            {
                items.Add(new PopupLine
                {
                    Key = TheColumn + column.Key,
                    Label = column.Label,
                    Checked = false,
                    Unavailable = column.Where
                });
            }

            // One row to bring every hidden column back - omitted while
            // nothing is hidden.
            if (HiddenCount > 0)
            {
                items.Add(new PopupSeparator());
                items.Add(new PopupLine
                {
                    Key = TheShowing,
                    Label = Text["ColumnChooser_ShowAll"],
                });
            }

            return items;
        }
    }

    /// <summary>
    /// Opens the menu from outside the chooser, for instance from a listing's
    /// own toolbar button, with <paramref name="column" /> as its current column.
    /// </summary>
    /// <param name="origin">Carried into the opened menu unchanged.</param>
    /// <param name="column">
    /// The column whose "hide" line the menu offers; null for none. The line
    /// only shows when that column is hideable and still shown.
    /// </param>
    /// <returns>Completes once the menu has opened.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="origin" /> was null.</exception>
    public Task OpenAsync(PopupOrigin origin, string? column)
    {
        ArgumentNullException.ThrowIfNull(origin);

        // Runs on the renderer's context, since callers outside the component's events may be on
        // another thread.
        return InvokeAsync(() =>
        {
            _origin = origin;
            _column = column;
            // Clears the hint flag so a menu opened from elsewhere never hands the hint over as
            // its trigger.
            _fromTheHint = false;
            // Each opening starts with an empty search.
            _search = string.Empty;
            StateHasChanged();
        });
    }

    private void ToggleFromTheHint()
    {
        // A click on the hint while the menu is open closes it.
        if (_origin is not null)
        {
            Close();
            return;
        }

        // Anchored by element id, which BuildRenderTree gives the hint.
        _origin = PopupOrigin.Beside(_hintId);
        _column = null;
        _fromTheHint = true;
        _search = string.Empty;
    }

    private void Find(string search) => _search = search;

    private void Close()
    {
        _origin = null;
        _column = null;
    }

    /// <summary>
    /// Applies a chosen key to a copy of <see cref="Hidden" /> and raises
    /// <see cref="HiddenChanged" /> with it. <see cref="TheHiding" /> hides the
    /// current column, <see cref="TheShowing" /> shows every column, and a
    /// column's key toggles that column.
    /// </summary>
    private Task ChooseAsync(string key)
    {
        // Works on an ordinal copy, whatever comparer the given set uses, so the caller's set is
        // never modified.
        var hidden = new HashSet<string>(Hidden, StringComparer.Ordinal);

        if (key == TheShowing)
            // Only the listed columns: a hidden key for a column not present
            // stays remembered for when it returns.
            hidden.ExceptWith(Columns.Select(column => column.Key));
        else if (key == TheHiding && _column is { } current)
            hidden.Add(current);
        else if (key.StartsWith(TheColumn, StringComparison.Ordinal))
        {
            string column = key[TheColumn.Length..];

            // Remove fails when the column is shown, so the same line hides a shown column and
            // shows a hidden one.
            if (!hidden.Remove(column))
                hidden.Add(column);
        }

        // Set locally so the next render reflects the choice before the parent passes the set
        // back.
        Hidden = hidden;
        return HiddenChanged.InvokeAsync(hidden);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The hint shows only while something is hidden. Once every column is shown again it
        // disappears, even while the menu stays open.
        if (HiddenCount > 0)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "id", _hintId);
            builder.AddAttribute(2, "type", "button");
            builder.AddAttribute(3, "class", "column-chooser-hint");
            builder.AddAttribute(4, "aria-haspopup", "menu");
            // Tracks the menu, opened by the hint or by OpenAsync alike.
            builder.AddAttribute(5, "aria-expanded", _origin is null ? "false" : "true");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFromTheHint));
            // Captured for use as the menu's trigger when it was opened from the hint.
            builder.AddElementReferenceCapture(8, element => _hint = element);
            builder.OpenComponent<Hint>(9);
            builder.AddComponentParameter(10, "Text", HintText);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (_origin is { } origin)
        {
            // An explicit Owner wins. Otherwise the hint is the trigger only when it opened the
            // menu; a menu opened through OpenAsync gets none, since the hint may not even be
            // rendered.
            ElementReference? trigger = Owner ?? (_fromTheHint ? _hint : null);

            builder.OpenComponent<Popup>(11);
            builder.AddComponentParameter(12, "Cells", Cells);
            builder.AddComponentParameter(13, "Label", (string)Text["ColumnChooser_Label"]);
            builder.AddComponentParameter(14, "Origin", origin);
            builder.AddComponentParameter(15, "Trigger", trigger);
            // Stays open after each choice so several columns can be toggled in one visit.
            builder.AddComponentParameter(16, "StaysOpen", true);
            builder.AddComponentParameter(17, "Search", _search);
            builder.AddComponentParameter(18, "SearchChanged", EventCallback.Factory.Create<string>(this, Find));
            builder.AddComponentParameter(19, "OnChoose", EventCallback.Factory.Create<string>(this, ChooseAsync));
            builder.AddComponentParameter(20, "OnClose", EventCallback.Factory.Create(this, Close));
            builder.CloseComponent();
        }
    }
}
