/*
 * Turns a Kubernetes manifest into a YAML string, taking either a JSON object or an edited
 * ManifestMapping tree. Both entry points drive a YamlDotNet Emitter that writes to a StringWriter
 * with "\n" line ends, wrap the content in stream and document events, and return the text. JSON
 * is walked by Manifest, Value and Mapping, while the edited tree is walked by Node. Every string
 * passes through Text, which picks a literal, double-quoted or plain style, while numbers,
 * booleans and nulls pass through Plain unchanged. Empty mappings and sequences come out in flow
 * style as {} and [], and non-empty ones in block style.
 */
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using ManifestMapping = ZenvoMex.Domain.Resources.ManifestMapping;
using ManifestNode = ZenvoMex.Domain.Resources.ManifestNode;
using ManifestScalar = ZenvoMex.Domain.Resources.ManifestScalar;
using ManifestSequence = ZenvoMex.Domain.Resources.ManifestSequence;

namespace ZenvoMex.Infrastructure.Kubernetes;

// The one way a manifest becomes the YAML the product shows and copies: each value
// decides its own quotes, managedFields is never reached, and apiVersion/kind stand first.
internal static partial class ManifestYaml
{
    private const string TheMetadata = "metadata";
    private const string TheManagedFields = "managedFields";
    private static readonly string[] TheHead = ["apiVersion", "kind"];

    public static string Of(JsonElement manifest)
    {
        // Only an object has keys that can be put in order and filtered, so arrays, strings and
        // other values are rejected before any event is emitted.
        if (manifest.ValueKind != JsonValueKind.Object)
        {
            throw new ArgumentException("A manifest is a JSON object.", nameof(manifest));
        }

        using var writer = new StringWriter(CultureInfo.InvariantCulture) { NewLine = "\n" };
        var emitter = new Emitter(writer, new EmitterSettings().WithNewLine("\n"));
        emitter.Emit(new StreamStart());
        emitter.Emit(new DocumentStart());
        Manifest(emitter, manifest);
        // With an implicit document end, no "..." marker trails the returned text.
        emitter.Emit(new DocumentEnd(isImplicit: true));
        emitter.Emit(new StreamEnd());
        return writer.ToString();
    }

    // The same words for the mapping a team edits. A mapping forgets nothing — comments,
    // scalar styles, key order: what was unsaved reads back exactly as it was written.
    public static string Of(ManifestMapping manifest)
    {
        ArgumentNullException.ThrowIfNull(manifest);

        using var writer = new StringWriter(CultureInfo.InvariantCulture) { NewLine = "\n" };
        var emitter = new Emitter(writer, new EmitterSettings().WithNewLine("\n"));
        emitter.Emit(new StreamStart());
        emitter.Emit(new DocumentStart());
        Node(emitter, manifest);
        emitter.Emit(new DocumentEnd(isImplicit: true));
        emitter.Emit(new StreamEnd());
        return writer.ToString();
    }

    /// <summary>
    /// Recurses through the edited tree in its stored order, so key order is kept exactly as held.
    /// </summary>
    private static void Node(IEmitter emitter, ManifestNode node)
    {
        if (node is ManifestMapping mapping)
        {
            // An empty mapping is written as {} so that it still reads back as a mapping rather
            // than as a key with no value.
            emitter.Emit(new MappingStart(null, null, isImplicit: true,
                mapping.Fields.Count == 0 ? MappingStyle.Flow : MappingStyle.Block));
            foreach (var field in mapping.Fields)
            {
                // A key states itself: quoted only where a plain line would not read back.
                Text(emitter, field.Name);
                Node(emitter, field.Value);
            }

            emitter.Emit(new MappingEnd());
            return;
        }

        if (node is ManifestSequence sequence)
        {
            emitter.Emit(new SequenceStart(null, null, isImplicit: true,
                sequence.Items.Count == 0 ? SequenceStyle.Flow : SequenceStyle.Block));
            foreach (var item in sequence.Items)
            {
                Node(emitter, item);
            }

            emitter.Emit(new SequenceEnd());
            return;
        }

        // A tagged scalar is written plain with its explicit tag, so the tag and not the spelling
        // decides the type, even where the text looks like a number.
        if (node is ManifestScalar { Tag: { } tag } typed)
        {
            emitter.Emit(new Scalar(null, new TagName(tag), typed.Text, ScalarStyle.Plain, false, false));
            return;
        }

        // Plain scalars skip the quoting decision and keep their exact words.
        if (node is ManifestScalar { IsPlain: true } plain)
        {
            Plain(emitter, plain.Text);
            return;
        }

        if (node is ManifestScalar text)
        {
            Text(emitter, text.Text);
        }
    }

    private static void Manifest(IEmitter emitter, JsonElement manifest)
    {
        emitter.Emit(new MappingStart(null, null, isImplicit: true,
            manifest.EnumerateObject().Any() ? MappingStyle.Block : MappingStyle.Flow));
        // The head keys are written in TheHead order, and only those present; the main loop below
        // skips them so none is written twice.
        foreach (var name in TheHead)
        {
            if (manifest.TryGetProperty(name, out var value))
            {
                Text(emitter, name);
                Value(emitter, value);
            }
        }

        foreach (var field in manifest.EnumerateObject())
        {
            if (TheHead.Contains(field.Name))
            {
                continue;
            }

            Text(emitter, field.Name);
            // Only an object under metadata is filtered; a metadata of any other kind goes through
            // Value as it is.
            if (field.NameEquals(TheMetadata) && field.Value.ValueKind == JsonValueKind.Object)
            {
                // The filter applies at the metadata level alone, so a managedFields key nested
                // anywhere else is still written.
                Mapping(emitter, Fields(field.Value).Where(each => each.Key != TheManagedFields));
            }
            else
            {
                Value(emitter, field.Value);
            }
        }

        emitter.Emit(new MappingEnd());
    }

    private static IEnumerable<KeyValuePair<string, JsonElement>> Fields(JsonElement value) =>
        value.EnumerateObject().Select(field => new KeyValuePair<string, JsonElement>(field.Name, field.Value));

    private static void Value(IEmitter emitter, JsonElement value)
    {
        switch (value.ValueKind)
        {
            case JsonValueKind.Object:
                Mapping(emitter, Fields(value));
                break;
            case JsonValueKind.Array:
                // The list is materialised so its count can choose the flow or block style before
                // SequenceStart, and the array is enumerated only once.
                var items = value.EnumerateArray().ToList();
                emitter.Emit(new SequenceStart(null, null, isImplicit: true,
                    items.Count == 0 ? SequenceStyle.Flow : SequenceStyle.Block));
                foreach (var item in items)
                {
                    Value(emitter, item);
                }

                emitter.Emit(new SequenceEnd());
                break;
            case JsonValueKind.String:
                Text(emitter, value.GetString() ?? string.Empty);
                break;
            case JsonValueKind.Number:
                // GetRawText keeps the number's JSON spelling; for example, 1.50 stays 1.50 and
                // 1e3 stays 1e3 instead of being reformatted.
                Plain(emitter, value.GetRawText());
                break;
            case JsonValueKind.True:
                Plain(emitter, "true");
                break;
            case JsonValueKind.False:
                Plain(emitter, "false");
                break;
            default:
                // This branch covers JSON null and any other kind not matched above.
                Plain(emitter, "null");
                break;
        }
    }

    private static void Mapping(IEmitter emitter, IEnumerable<KeyValuePair<string, JsonElement>> fields)
    {
        // Materialising the lazy Fields/Where chain gives the count needed to choose the style and
        // avoids enumerating the source twice.
        var pairs = fields.ToList();
        emitter.Emit(new MappingStart(null, null, isImplicit: true,
            pairs.Count == 0 ? MappingStyle.Flow : MappingStyle.Block));
        foreach (var (name, value) in pairs)
        {
            Text(emitter, name);
            Value(emitter, value);
        }

        emitter.Emit(new MappingEnd());
    }

    // Every string decides its own writing: nothing is quoted because it sits in a
    // particular position, but because it would otherwise not read back as itself.
    private static void Text(IEmitter emitter, string text)
    {
        // The newline test comes first, so "a\nb" becomes a literal block. Otherwise "true" or
        // "42" is double-quoted and "nginx" stays plain.
        var style = text.Contains('\n', StringComparison.Ordinal)
            ? ScalarStyle.Literal
            : ReadsAsAnotherType(text)
                ? ScalarStyle.DoubleQuoted
                : ScalarStyle.Plain;
        // With both implicit flags set, either the plain or the quoted form is read back as a
        // string without a written tag.
        emitter.Emit(new Scalar(null, null, text, style, isPlainImplicit: true, isQuotedImplicit: true));
    }

    // A number, truth or null keeps its own words — only its collection is taken apart.
    private static void Plain(IEmitter emitter, string text) =>
        emitter.Emit(new Scalar(null, null, text, ScalarStyle.Plain, isPlainImplicit: true, isQuotedImplicit: false));

    // Core schema readings only: the YAML every client reads these documents against.
    private static bool ReadsAsAnotherType(string text) =>
        text.Length == 0
        || NullOrBoolean().IsMatch(text)
        || Integer().IsMatch(text)
        || Float().IsMatch(text);

    /// <summary>
    /// Besides null, ~, true and false, this also matches yes/no, on/off and the single letters y/n
    /// in three casings, so "on" and "Y" get quoted.
    /// </summary>
    [GeneratedRegex("^(~|null|Null|NULL|y|Y|yes|Yes|YES|n|N|no|No|NO|true|True|TRUE|false|False|FALSE|on|On|ON|off|Off|OFF)$")]
    private static partial Regex NullOrBoolean();

    /// <summary>
    /// Covers signed decimal digits with underscores, 0b, 0o and 0x prefixes, and colon-separated
    /// groups; for example, "1:30" and "0755" both match and are quoted.
    /// </summary>
    [GeneratedRegex("^[-+]?(0b[01_]+|0o[0-7_]+|0x[0-9a-fA-F_]+|[0-9][0-9_]*(:[0-5]?[0-9])*)$")]
    private static partial Regex Integer();

    /// <summary>
    /// Covers dotted forms like ".5" and "1.", exponent forms like "1e3", and ".inf" and ".nan" in
    /// three casings; for example, "-.inf" and "2E10" are quoted.
    /// </summary>
    [GeneratedRegex(@"^([-+]?([0-9][0-9_]*)?\.[0-9_]*([eE][-+]?[0-9]+)?|[-+]?[0-9][0-9_]*[eE][-+]?[0-9]+|[-+]?\.(inf|Inf|INF)|\.(nan|NaN|NAN))$")]
    private static partial Regex Float();
}
