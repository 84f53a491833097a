namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>How a chart words its values.</summary>
public enum ChartValueFormat
{
    /// <summary>A plain number.</summary>
    Number,

    /// <summary>A share from 0 to 1, worded out of a hundred.</summary>
    Percentage,

    /// <summary>An amount of memory, in bytes.</summary>
    Bytes,

    /// <summary>An amount of CPU, in thousandths of a core.</summary>
    Millicores,

    /// <summary>A number per second.</summary>
    Rate,
}
