using System.Globalization;

namespace Jalronor.Sdk.Ui.Components.Tables;

/// <summary>
/// A selection among the rows of a <see cref="TableRows{T}"/> keeps each row by its place in the
/// listing, written as its key; <see cref="Following{T}"/> carries the places over to a later listing.
/// </summary>
public sealed partial record RowSelection
{
    /// <summary>How many rows are selected.</summary>
    public int Count => Keys.Count;

    /// <summary>The places selected, in order.</summary>
    public IReadOnlyList<int> Indexes =>
        [.. Keys.Select(key => int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out var place) ? place : -1)
            .Where(place => place >= 0).Order()];

    /// <summary>The place of the lead row, or <see langword="null"/>.</summary>
    public int? LeadIndex => int.TryParse(Lead, NumberStyles.None, CultureInfo.InvariantCulture, out var place) ? place : null;

    /// <summary>Just the row at <paramref name="place"/>, anchored and leading.</summary>
    public static RowSelection Of(int place) => Of(KeyOf(place));

    /// <summary>Whether the row at <paramref name="place"/> is selected.</summary>
    public bool Contains(int place) => Contains(KeyOf(place));

    /// <summary>
    /// The same rows in <paramref name="rows"/> as were selected in <paramref name="earlier"/>:
    /// each place is followed by its row's key, and rows that left the listing drop out, with an
    /// endpoint that went with them.
    /// </summary>
    public RowSelection Following<T>(TableRows<T> earlier, TableRows<T> rows)
    {
        ArgumentNullException.ThrowIfNull(earlier);
        ArgumentNullException.ThrowIfNull(rows);

        string? Follow(string? key) =>
            key is not null && int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out var place)
            && place < earlier.Count && rows.IndexOf(earlier.KeyAt(place)) is var now and >= 0
                ? KeyOf(now)
                : null;

        return new RowSelection
        {
            Keys = new HashSet<string>(Keys.Select(Follow).OfType<string>(), StringComparer.Ordinal),
            Anchor = Follow(Anchor),
            Lead = Follow(Lead),
        };
    }

    /// <summary>The key a place is kept by.</summary>
    internal static string KeyOf(int place) => place.ToString(CultureInfo.InvariantCulture);
}
