using Jalronor.Sdk.Ui.Components.Tables;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Components.Tables;

/// <summary>
/// What a resource table is holding, for the code around it.
/// </summary>
public sealed record ResourceSelection
{
    /// <summary>Nothing is selected.</summary>
    public static ResourceSelection None { get; } = new() { Selected = RowSelection.None };

    /// <summary>The rows that are selected.</summary>
    public required RowSelection Selected { get; init; }

    /// <summary>
    /// Every resource the screen was holding when it was asked. Unset when the calling screen
    /// did not hand any over.
    /// </summary>
    public TableRows<ResourceRowView> Among { get; init; }

    /// <summary>The key of the resource that was asked for.</summary>
    public string Asked { get; init; }

    /// <summary>
    /// A selection that asks for a single resource and selects nothing.
    /// </summary>
    /// <param name="key">The row's stable key — never the name, which is not unique across namespaces or kinds.</param>
    public static ResourceSelection Of(string key)
    {
        // Without this check, Of(null) would hold the same values as None and compare equal to it
        // as a record.
        ArgumentNullException.ThrowIfNull(key);
        // Asking for a resource selects no row, so Selected stays None.
        return new() { Selected = RowSelection.None, Asked = key };
    }
}
