using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// Reads what the status of an exec said.
/// </summary>
internal static class PodTerminals
{
    /// <summary>
    /// The reason the status gives when the program quit without work.
    /// </summary>
    private const string ANonZeroExit = "NonZeroExitCode";

    /// <summary>
    /// The field of the cause that names the number a program closed it with.
    /// </summary>
    private const string TheExitCode = "ExitCode";

    /// <summary>
    /// What the exec answers when the program to run is not in the image.
    /// </summary>
    private static readonly IReadOnlyList<string> TheMissingProgram =
        ["executable file not found", "no such file or directory"];

    /// <summary>
    /// What one status says: the number a program closed with, or what plainly failed the exec; both empty when the exec ended
    /// with no answer.
    /// </summary>
    public static (int? exitCode, string? failure) StatusOf(string? said)
    {
        // Null, empty or blank status text means the exec ended with no answer, so both parts are
        // null.
        if (string.IsNullOrWhiteSpace(said))
        {
            return default;
        }

        try
        {
            using var document = JsonDocument.Parse(said);
            var status = document.RootElement;
            // A JSON value that is not an object is treated the same as no answer.
            if (status.ValueKind != JsonValueKind.Object)
            {
                return default;
            }

            if (Text(status, "status") == "Success")
            {
                return (0, null);
            }

            // Only a NonZeroExitCode reason is searched for an exit code; the first cause named
            // ExitCode with an integer message wins.
            if (Text(status, "reason") == ANonZeroExit && status.TryGetProperty("details", out var details)
                && details.ValueKind == JsonValueKind.Object
                && details.TryGetProperty("causes", out var causes) && causes.ValueKind == JsonValueKind.Array)
            {
                foreach (var cause in causes.EnumerateArray())
                {
                    if (Text(cause, "reason") == TheExitCode
                        && int.TryParse(Text(cause, "message"), NumberStyles.Integer, CultureInfo.InvariantCulture,
                            out var exit))
                    {
                        return (exit, null);
                    }
                }
            }

            // Any other status falls back to its message, or the whole trimmed text when it has
            // none.
            return (null, Text(status, "message") ?? said.Trim());
        }
        catch (JsonException)
        {
            // Text that is not JSON is taken as the failure itself, for example a plain error
            // line.
            return (null, said.Trim());
        }
    }

    /// <summary>
    /// Whether a failure tells that the program to run is not there.
    /// </summary>
    public static bool IsAMissingProgram(string failure) => TheMissingProgram.Any(
        said => failure.Contains(said, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Yields null unless the value is an object holding the name as a string, so absent or
    /// non-string fields never throw.
    /// </summary>
    private static string? Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var said)
        && said.ValueKind == JsonValueKind.String ? said.GetString() : null;
}
