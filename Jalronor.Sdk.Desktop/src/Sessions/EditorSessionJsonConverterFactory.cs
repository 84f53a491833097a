/*
 * Serializes editor sessions whose tabs may be of several concrete types. The factory claims any
 * closed EditorSession<T> and builds a converter for that T. The converter writes the groups,
 * focus, orientation and tool-window state, and wraps every tab as an object naming its runtime
 * type beside its payload. Reading reverses this: it resolves each named type and deserializes the
 * payload with the options' metadata for that type, so every concrete tab type needs type info
 * from the options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>
/// Writes an <see cref="EditorSession{TTab}"/> with each tab's type beside it, so a session of
/// tabs of several kinds reads back as the same kinds. The tabs themselves go through the
/// options' metadata of their own types.
/// </summary>
public sealed class EditorSessionJsonConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert) =>
        typeToConvert.IsGenericType && typeToConvert.GetGenericTypeDefinition() == typeof(EditorSession<>);

    /// <summary>
    /// MakeGenericType uses the session's single type argument, so EditorSession&lt;FileTab&gt;
    /// gives EditorSessionJsonConverter&lt;FileTab&gt;; the options are not captured, and each call
    /// reads them itself.
    /// </summary>
    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
        (JsonConverter)Activator.CreateInstance(typeof(EditorSessionJsonConverter<>).MakeGenericType(typeToConvert.GetGenericArguments()))!;
}

internal sealed class EditorSessionJsonConverter<TTab> : JsonConverter<EditorSession<TTab>>
    where TTab : IEditorSessionTab
{
    public override EditorSession<TTab> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Parsing the whole value into a document first lets members be looked up by name in any
        // order.
        using var document = JsonDocument.ParseValue(ref reader);
        var root = document.RootElement;
        if (root.ValueKind != JsonValueKind.Object)
            throw new JsonException("An editor session is an object.");
        List<EditorTabGroup<TTab>> groups = [];
        if (root.TryGetProperty("groups", out var groupsElement))
        {
            foreach (var group in groupsElement.EnumerateArray())
            {
                List<TTab> tabs = [];
                if (group.TryGetProperty("tabs", out var tabsElement))
                {
                    foreach (var tab in tabsElement.EnumerateArray())
                        tabs.Add(TabOf(tab, options));
                }
                var selected = group.TryGetProperty("selected", out var selectedElement) ? selectedElement.GetString() : null;
                groups.Add(EditorTabGroup<TTab>.Of(tabs, selected));
            }
        }
        // Missing members take the same values as Fresh: focus 0, Side orientation (also used when
        // the name is not recognized) and tool window open.
        var focused = root.TryGetProperty("focusedGroup", out var focusedElement) ? focusedElement.GetInt32() : 0;
        var orientation = root.TryGetProperty("orientation", out var orientationElement)
            && Enum.TryParse<EditorSplitOrientation>(orientationElement.GetString(), out var parsed)
                ? parsed
                : EditorSplitOrientation.Side;
        var toolWindowOpen = !root.TryGetProperty("toolWindowOpen", out var openElement) || openElement.GetBoolean();
        return EditorSession<TTab>.Of(groups, focused, orientation, toolWindowOpen);
    }

    public override void Write(Utf8JsonWriter writer, EditorSession<TTab> value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteStartArray("groups");
        foreach (var group in value.Groups)
        {
            writer.WriteStartObject();
            writer.WriteStartArray("tabs");
            foreach (var tab in group.Tabs)
            {
                var type = tab.GetType();
                writer.WriteStartObject();
                // The runtime type's FullName, not TTab, is the name TabOf looks up again.
                writer.WriteString("type", type.FullName);
                writer.WritePropertyName("tab");
                JsonSerializer.Serialize(writer, tab, options.GetTypeInfo(type));
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            // A null selection is left out, and Read turns a missing one back into null.
            if (group.Selected is { } selected)
                writer.WriteString("selected", selected);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteNumber("focusedGroup", value.FocusedGroup);
        writer.WriteString("orientation", value.Orientation.ToString());
        writer.WriteBoolean("toolWindowOpen", value.ToolWindowOpen);
        writer.WriteEndObject();
    }

    static TTab TabOf(JsonElement element, JsonSerializerOptions options)
    {
        var name = element.TryGetProperty("type", out var typeElement) ? typeElement.GetString() : null;
        // TTab's own assembly is searched first; Type.GetType then looks in the calling assembly
        // and the core library, since a FullName carries no assembly.
        var type = name is null ? null : typeof(TTab).Assembly.GetType(name) ?? Type.GetType(name);
        // Only types assignable to TTab are deserialized; any other name, or a missing payload,
        // fails the read.
        if (type is null || !typeof(TTab).IsAssignableFrom(type) || !element.TryGetProperty("tab", out var tab))
            throw new JsonException($"'{name}' is no kind of {typeof(TTab).Name}.");
        // A literal null payload is rejected instead of being added as a null tab.
        return (TTab)(tab.Deserialize(options.GetTypeInfo(type))
            ?? throw new JsonException($"A tab of the session is null."));
    }
}
