using System.Text.Json;
using System.Text.Json.Serialization;
using ZenvoMex.Domain.Sessions;

namespace ZenvoMex.Infrastructure.Sessions;

/// <summary>
/// Reads and writes a <see cref="NamespaceChoice"/>, which the session's file holds as an object that
/// says whether a namespace was chosen and, when it was, which one.
/// </summary>
internal sealed class NamespaceChoiceJsonConverter : JsonConverter<NamespaceChoice>
{
    /// <summary>
    /// The property that says whether a namespace was chosen at all; it must be present and a
    /// boolean for any choice to read.
    /// </summary>
    private const string ChosenName = "chosen";
    /// <summary>
    /// Written only when the choice holds a name, so its absence on reading means every namespace.
    /// </summary>
    private const string NameName = "name";

    public override NamespaceChoice Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A choice is an object that says whether one was made and, when it was, which namespace. "No"
        // is no chosen namespace, and a chosen one without a name chooses every namespace, so a
        // session's file that never mentioned a namespace still reads as one.
        using var document = JsonDocument.ParseValue(ref reader);
        var root = document.RootElement;
        // Anything that is not an object with a boolean "chosen" is refused rather than read as a
        // default choice.
        if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty(ChosenName, out var chosen) ||
            chosen.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
        {
            throw new JsonException("A choice of a namespace is an object that says whether one was chosen.");
        }

        if (!chosen.GetBoolean())
        {
            return NamespaceChoice.None;
        }

        // A name that is present but not a string reads the same as no name: every namespace.
        return root.TryGetProperty(NameName, out var name) && name.ValueKind is JsonValueKind.String
            ? NamespaceChoice.Named(name.GetString())
            : NamespaceChoice.Every;
    }

    public override void Write(Utf8JsonWriter writer, NamespaceChoice value, JsonSerializerOptions options)
    {
        ArgumentNullException.ThrowIfNull(writer);
        ArgumentNullException.ThrowIfNull(value);

        writer.WriteStartObject();
        writer.WriteBoolean(ChosenName, value.Chosen);
        // Nothing is written for a choice without a name, which reads back as every namespace when
        // chosen.
        if (value.Name is { } name)
        {
            writer.WriteString(NameName, name);
        }
        writer.WriteEndObject();
    }
}
