using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Metrics;

/// <summary>
/// Renders usage in its human form.
/// </summary>
/// <remarks>
/// CPU below one core is shown in millicores, and whole cores with up to two decimals. Memory is
/// shown in binary units, from bytes up to tebibytes.
/// </remarks>
public sealed class UsageAmounts(IStringLocalizer<UsageAmounts> text)
{
    private IStringLocalizer<UsageAmounts> Text { get; } = text;

    /// <summary>
    /// One core and above drops to whole cores, so 1500 reads as 1.5 and 1000 as 1; below that the
    /// raw millicores go through the localized text.
    /// </summary>
    public string Cores(long millicores) =>
        millicores >= 1000
            ? (millicores / 1000d).ToString("#,0.##", System.Globalization.CultureInfo.CurrentCulture)
            : Text["UsageAmounts_Millicores", millicores.ToString("N0", System.Globalization.CultureInfo.CurrentCulture)].Value;

    /// <summary>
    /// Negative input skips the loop and prints as plain bytes.
    /// </summary>
    public string Bytes(long bytes)
    {
        double n = bytes;
        int exponent = 0;

        // Stops at exponent 4, so anything past tebibytes stays in tebibytes with a larger number,
        // for example 2048 TiB.
        while (n >= 1024 && exponent < 4)
        {
            n /= 1024;
            exponent++;
        }

        // Plain bytes are whole numbers; larger units keep one decimal, so 1536 reads as 1.5 KiB.
        string number = n.ToString(exponent is 0 ? "N0" : "#,0.#", System.Globalization.CultureInfo.CurrentCulture);

        return exponent switch
        {
            0 => Text["UsageAmounts_Bytes", number],
            1 => Text["UsageAmounts_Kibibytes", number],
            2 => Text["UsageAmounts_Mebibytes", number],
            3 => Text["UsageAmounts_Gibibytes", number],
            _ => Text["UsageAmounts_Tebibytes", number],
        };
    }
}
