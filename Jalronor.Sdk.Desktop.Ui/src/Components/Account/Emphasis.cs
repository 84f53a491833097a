using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

// Renders the `{0}`, `{1}` ... markers of a localised sentence as `<strong>`,
// so the one screenful can mark a word without giving it a colour of its own.
internal static partial class Emphasis
{
    /// <summary>
    /// Example: "Keep {0} safe" with ["X"] renders "Keep ", then X in strong, then " safe". Markers
    /// must index into arguments or the render throws; text without markers renders as it is.
    /// </summary>
    public static RenderFragment Of(string format, params IReadOnlyList<string> arguments)
        => builder =>
        {
            var from = 0;

            foreach (Match match in Marker().Matches(format))
            {
                builder.AddContent(0, format[from..match.Index]);

                builder.OpenElement(1, "strong");
                builder.AddContent(2, arguments[int.Parse(match.Groups["index"].Value, CultureInfo.InvariantCulture)]);
                builder.CloseElement();

                // Advance past the marker so the next slice starts right after its closing brace.
                from = match.Index + match.Length;
            }

            builder.AddContent(3, format[from..]);
        };

    [GeneratedRegex(@"\{(?<index>\d+)\}")]
    private static partial Regex Marker();
}
