using System.Globalization;
using System.Text;

namespace Jalronor.Sdk.Ui.Primitives.Tables;

/// <summary>
/// Which table the columns of a head are of, and how wide each of them is.
/// </summary>
public sealed class TableColumns
{
    private readonly (string Name, int Width)[] _columns;

    private IReadOnlyDictionary<string, int>? _given;

    /// <summary>
    /// What is taken from the file, by the name of the column in it.
    /// </summary>
    private Dictionary<string, int> _widths = new(StringComparer.Ordinal);

    /// <summary>The columns that are not drawn.</summary>
    private IReadOnlySet<string> _hidden = new HashSet<string>(StringComparer.Ordinal);

    public TableColumns(
        string table,
        params (string Name, int Width)[] columns)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(table);
        ArgumentNullException.ThrowIfNull(columns);
        if (columns.Length == 0)
        {
            throw new ArgumentException("A table has at least one column.", nameof(columns));
        }

        Table = table;
        _columns = columns;
    }

    /// <summary>
    /// What the table is called, so that its columns do not fold into another's.
    /// </summary>
    public string Table { get; }

    /// <summary>
    /// What the shown part of the head is drawn at, in `--table-columns` and
    /// `--table-width`.
    /// </summary>
    public string Style
    {
        get
        {
            var shown = Shown;
            var all = new StringBuilder("--table-columns:");
            var width = 0;
            for (var at = 0; at < shown.Count; at++)
            {
                var (column, asked) = shown[at];
                // The last shown column always uses its asked width as the floor of its minmax,
                // whatever it was dragged to.
                var each = at == shown.Count - 1 ? asked : WidthOf(column) ?? asked;

                // The total counts the last column at its floor, so --table-width is the least the
                // shown head needs.
                width += each;
                // The last is fitted rather than fixed, so that a table with room
                // left over spreads into it.
                if (at == shown.Count - 1)
                {
                    // Written invariantly so a culture with other digits or separators cannot
                    // break the CSS.
                    all.Append(CultureInfo.InvariantCulture, $" minmax({each}px, 1fr)");
                }
                else
                {
                    all.Append(CultureInfo.InvariantCulture, $" {each}px");
                }
            }

            return all.Append(
                    CultureInfo.InvariantCulture,
                    $"; --table-width: {width}px")
                .ToString();
        }
    }

    /// <summary>Which of the columns it was given are drawn, in the order of the file.</summary>
    private IReadOnlyList<(string Name, int Width)> Shown
    {
        get
        {
            var shown = new List<(string, int)>();
            shown.AddRange(
                from column in _columns
                where !_hidden.Contains(column.Name)
                select column);
            return shown;
        }
    }

    /// <summary>
    /// Takes what the file says each of them was dragged to.
    /// </summary>
    /// <remarks>
    /// Only when the one that is given is not the one that is held, so that a width
    /// dragged since is not wiped by the same dictionary handed in again.
    /// </remarks>
    public void Take(IReadOnlyDictionary<string, int>? columns)
    {
        // Compared by reference, not content: a new dictionary with the same widths still replaces
        // what was dragged.
        if (ReferenceEquals(columns, _given))
        {
            return;
        }

        _given = columns;
        // Copied, so a later Resized writes into this class's own dictionary and never into the
        // one handed in.
        _widths = columns is null
            ? new Dictionary<string, int>(StringComparer.Ordinal)
            : new Dictionary<string, int>(columns, StringComparer.Ordinal);
    }

    /// <summary>Takes the names of the columns that are not shown, which may be none.</summary>
    public void Hide(IReadOnlySet<string>? columns) => _hidden =
        columns ?? ((IEnumerable<string>)[]).ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// How wide a column is drawn, or none for one that is not shown or is the last,
    /// which fills what is left.
    /// </summary>
    public int? WidthOf(string column)
    {
        var shown = Shown;
        var index = -1;
        for (var at = 0; at < shown.Count; at++)
        {
            // The loop does not stop at a match, so with two columns of one name the later index
            // wins.
            if (shown[at].Name == column)
            {
                index = at;
            }
        }

        // A name not shown and the last shown column both give null; the last is sized by Style
        // instead.
        if (index < 0 || index == shown.Count - 1)
        {
            return null;
        }

        return _widths.TryGetValue(column, out var width) ? width : shown[index].Width;
    }

    /// <summary>Remembers a column as it was dragged, clamped to what the column holds to.</summary>
    public ColumnWidth Resized(string column, int width)
    {
        // Clamped here too, so a width from any caller is stored within the cell's bounds.
        width = Math.Clamp(width, TableCell.MinimumWidth, TableCell.MaximumWidth);
        _widths[column] = width;

        return new ColumnWidth { Table = Table, Column = column, Width = width };
    }
}
