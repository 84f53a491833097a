using System.ComponentModel;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>The order a usage column's quantities sit in: by the number underneath the printed figure and never by
/// its spelling.</summary>
internal static class UsageOrder
{
    /// <summary>Whether <paramref name="column"/> is one of the measured ones, the only columns a usage row's numbers
    /// sit under.</summary>
    public static bool Measures(ResourceColumn column) => column is
        ResourceColumn.Cpu or ResourceColumn.Memory or ResourceColumn.CpuShare or ResourceColumn.MemoryShare or ResourceColumn.Pods;

    /// <summary>The order of two rows by <paramref name="column"/>'s number, a row with none placed by
    /// <paramref name="direction"/> against one with one.</summary>
    public static int CompareBy(ResourceColumn column, ResourceRowUsageView? x, ResourceRowUsageView? y, ListSortDirection direction)
    {
        // Callers must check Measures first. Any other column throws.
        if (!Measures(column))
        {
            throw new ArgumentOutOfRangeException(nameof(column), column, "The column is no column of the usage.");
        }

        var xValue = NumberOf(column, x);
        var yValue = NumberOf(column, y);
        // Ascending puts a row with no number after a row with one. Descending returns the
        // opposite sign for that pair.
        var multiplier = direction == ListSortDirection.Descending ? -1 : 1;
        return (xValue, yValue) switch
        {
            (null, null) => 0,
            (null, _) => multiplier,
            (_, null) => -multiplier,
            _ => xValue.Value.CompareTo(yValue.Value),
        };
    }

    /// <summary>The number <paramref name="row"/> carries for <paramref name="column"/>, a share reported outright or
    /// else the declared amount, nothing where the column had no reading to its name.</summary>
    private static double? NumberOf(ResourceColumn column, ResourceRowUsageView? row) => column switch
    {
        ResourceColumn.Cpu => row?.CpuMillicores is { } millicores ? millicores : null,
        ResourceColumn.Memory => row?.MemoryBytes is { } bytes ? bytes : null,
        ResourceColumn.CpuShare => row?.CpuShare ?? (row?.CpuDeclaredMillicores is { } millicores ? millicores : (double?)null),
        ResourceColumn.MemoryShare => row?.MemoryShare ?? (row?.MemoryDeclaredBytes is { } bytes ? bytes : (double?)null),
        _ => row?.Pods is { } pods ? pods : null,
    };
}
