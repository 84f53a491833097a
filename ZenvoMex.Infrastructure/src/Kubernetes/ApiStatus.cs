using System.Text.Json;
using System.Text.RegularExpressions;
using ZenvoMex.Application.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>The Kubernetes API's own account of why a request went wrong.</summary>
/// <remarks>
/// Infrastructure's edge: the client recognises a `Status` body in the
/// *types* it already deserialises and turns it into the vocabulary the
/// Application port speaks — causes and named conflicts — so the domain never
/// sees a status code or a JSON shape.
/// </remarks>
internal sealed partial record ApiStatus
{
    private const string AConflictOfManagers = "FieldManagerConflict";

    /// <summary>The API's human-readable sentence.</summary>
    public string? Message { get; init; }

    /// <summary>Why the request failed, as the API itself spelled it.</summary>
    public IReadOnlyList<ResourceCause> Causes { get; init; } = Array.Empty<ResourceCause>();

    /// <summary>Fields another manager owns, which server-side apply refused to take over.</summary>
    public IReadOnlyList<ResourceConflict> Conflicts { get; init; } = Array.Empty<ResourceConflict>();

    /// <summary>
    /// Reads an error body as an API `Status`, or <see langword="null"/> when the
    /// body is empty or is some other JSON the client merely cited.
    /// </summary>
    public static ApiStatus? Of(string? content)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(content);
            var root = document.RootElement;
            // Valid JSON that is not an object whose kind is the string "Status" is treated as no
            // status at all.
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("kind", out var kind)
                || kind.ValueKind != JsonValueKind.String
                || kind.GetString() != "Status")
            {
                return null;
            }

            var causes = new List<ResourceCause>();
            var conflicts = new List<ResourceConflict>();
            // A missing or misshapen details or causes leaves both lists empty rather than null.
            if (root.TryGetProperty("details", out var details)
                && details.ValueKind == JsonValueKind.Object
                && details.TryGetProperty("causes", out var items)
                && items.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in items.EnumerateArray())
                {
                    var reason = Text(item, "reason");
                    // The reason is compared exactly, and a manager conflict is never also listed
                    // as a cause.
                    if (reason == AConflictOfManagers)
                    {
                        conflicts.Add(
                            ConflictOf(Text(item, "field") ?? string.Empty, Text(item, "message") ?? string.Empty));
                    }
                    else
                    {
                        causes.Add(
                            new ResourceCause
                            {
                                Field = Text(item, "field") ?? string.Empty,
                                Message = Text(item, "message") ?? Text(item, "reason") ?? string.Empty,
                            });
                    }
                }
            }

            return new ApiStatus { Message = Text(root, "message"), Causes = causes, Conflicts = conflicts };
        }
        catch (JsonException)
        {
            // Malformed JSON gives null instead of throwing, the same as an empty body.
            return null;
        }
    }

    /// <summary>
    /// Says which manager and which field, from the API's own words, where the
    /// message carries them — and keeps the message where it does not.
    /// </summary>
    private static ResourceConflict ConflictOf(string field, string message)
    {
        // Only one leading dot is dropped, so ".spec.replicas" becomes "spec.replicas".
        // The first double-quoted text in the message is taken as the manager's name. A message
        // with quotes but nothing inside them yields an empty manager.
        var quoted = AManagerQuoted().Match(message);
        // With no quotes at all, the whole message stands in as the manager, so the detail is
        // kept.
        return new ResourceConflict
        {
            Field = field.StartsWith('.') ? field[1..] : field,
            Manager = quoted.Success ? quoted.Groups[1].Value : message,
        };
    }

    [GeneratedRegex("\"([^\"]*)\"")]
    private static partial Regex AManagerQuoted();

    /// <summary>
    /// Values that are present but not strings read as null and are never converted to text.
    /// </summary>
    private static string? Text(JsonElement value, string name)
    {
        return value.ValueKind == JsonValueKind.Object
               && value.TryGetProperty(name, out var property)
               && property.ValueKind == JsonValueKind.String
            ? property.GetString()
            : null;
    }
}
