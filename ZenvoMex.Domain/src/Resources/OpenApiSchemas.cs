using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace ZenvoMex.Domain.Resources;

/// <summary>
/// The validation schemas the API server publishes for the Kinds it serves (<c>OpenApiSchemas.Of</c>), compiled into the
/// shape a form needs: each schema's <c>$ref</c> pointers dereferenced, so a nested value carries its whole shape rather
/// than arriving as a reference.
/// </summary>
/// <remarks>
/// A Kind's schema is found by the <c>x-kubernetes-group-version-kind</c> extension it carries, not by its name.
///
/// An int-or-string value is recognised either by <c>x-kubernetes-int-or-string</c>, by the <c>int-or-string</c> format,
/// or by <c>oneOf</c>/<c>anyOf</c> alternatives that mix a string with an integer or number.
/// </remarks>
public static class OpenApiSchemas
{
    /// <summary>
    /// Only pointers starting with this prefix are followed. A $ref in any other form is not a
    /// reference here, so its schema is read as a plain node.
    /// </summary>
    private const string TheSchemas = "#/components/schemas/";

    /// <summary>
    /// Returns null when the document has no components.schemas object, or when no schema there
    /// carries a matching mark.
    /// </summary>
    public static ManifestSchema? Of(System.Text.Json.JsonElement document, string group, string version, string kind)
    {
        ArgumentNullException.ThrowIfNull(group);
        ArgumentNullException.ThrowIfNull(version);
        ArgumentNullException.ThrowIfNull(kind);

        if (!document.TryGetProperty("components", out var components) ||
            !components.TryGetProperty("schemas", out var bodies) ||
            bodies.ValueKind is not System.Text.Json.JsonValueKind.Object)
        {
            return null;
        }

        // The first marked schema in document order wins. Each call gets a fresh Resolver, so
        // nothing is cached across calls.
        foreach (var schema in bodies.EnumerateObject())
        {
            if (Marks(schema.Value, group, version, kind))
            {
                return new Resolver(bodies).Resolve(schema.Name);
            }
        }

        return null;
    }

    /// <summary>
    /// Whether the schema's <c>x-kubernetes-group-version-kind</c> list names the given group, version and kind.
    /// </summary>
    private static bool Marks(System.Text.Json.JsonElement schema, string group, string version, string kind)
    {
        return schema.ValueKind is System.Text.Json.JsonValueKind.Object &&
               schema.TryGetProperty("x-kubernetes-group-version-kind", out var marks) &&
               marks.ValueKind is System.Text.Json.JsonValueKind.Array &&
               marks.EnumerateArray().Any(mark =>
                   Text(mark, "group") == group &&
                   Text(mark, "version") == version &&
                   Text(mark, "kind") == kind);
    }

    /// <summary>
    /// Absent and non-string properties both read as empty, so callers cannot tell the two apart.
    /// </summary>
    private static string Text(System.Text.Json.JsonElement element, string name)
    {
        return element.TryGetProperty(name, out var property) && property.ValueKind is System.Text.Json.JsonValueKind.String
            ? property.GetString()!
            : string.Empty;
    }

    /// <summary>
    /// <paramref name="schemas"/> is the document's whole <c>components.schemas</c> object. Each component is resolved once
    /// and kept; a component that refers back to itself resolves, at the point it recurs, to <see cref="ManifestSchema.Any"/>.
    /// </summary>
    private sealed class Resolver(System.Text.Json.JsonElement schemas)
    {
        private readonly Dictionary<string, ManifestSchema> _resolved = new(StringComparer.Ordinal);
        private readonly HashSet<string> _resolving = new(StringComparer.Ordinal);

        public ManifestSchema Resolve(string name)
        {
            if (_resolved.TryGetValue(name, out var done))
            {
                return done;
            }

            // A reference to a component the document does not declare, or to one still being resolved — a component
            // that refers back to itself, directly or through another — is answered with Any.
            if (!schemas.TryGetProperty(name, out var schema) ||
                !_resolving.Add(name))
            {
                return ManifestSchema.Any;
            }

            // The name stays in _resolving until Read returns, so a reference back to it during
            // Read is cut to Any.
            var resolved = Read(schema);
            _resolving.Remove(name);
            // The cut shape is what gets cached. Later lookups of any member of the cycle get the
            // Any that was placed when the cycle was first entered, whichever component they start
            // from.
            _resolved[name] = resolved;
            return resolved;
        }

        private ManifestSchema Read(System.Text.Json.JsonElement schema)
        {
            // A non-object schema, such as a bare boolean, carries no shape to read.
            if (schema.ValueKind is not System.Text.Json.JsonValueKind.Object)
            {
                return ManifestSchema.Any;
            }

            // A reference is the referenced schema and not a type — but it may carry the caller's own description of the
            // one slot it occupies, which overrides the component's.
            var reference = Referenced(schema);
            if (reference is not null)
            {
                // Siblings of the $ref other than description, such as type or properties, are not
                // read.
                var resolved = Resolve(reference);
                var restated = DescriptionOf(schema);
                // An absent or identical description returns the cached instance itself instead of
                // a copy.
                if (restated is null || restated == resolved.Description)
                {
                    return resolved;
                }

                // Only the description is overridden; the rest of the referenced schema is kept as it is.
                return resolved with { Description = restated };
            }

            var type = TypeOf(schema);
            // Inline properties, items and additionalProperties are read again on every visit.
            // Only named components are cached.
            return new ManifestSchema
            {
                Type = type,
                Properties = schema.TryGetProperty("properties", out var properties) && properties.ValueKind is System.Text.Json.JsonValueKind.Object
                    ? properties.EnumerateObject().ToDictionary(
                        property => property.Name, property => Read(property.Value), StringComparer.Ordinal)
                    : new Dictionary<string, ManifestSchema>(StringComparer.Ordinal),
                Required = schema.TryGetProperty("required", out var required) && required.ValueKind is System.Text.Json.JsonValueKind.Array
                    ? [.. required.EnumerateArray().Where(each => each.ValueKind is System.Text.Json.JsonValueKind.String).Select(each => each.GetString()!)]
                    : [],
                Items = schema.TryGetProperty("items", out var items) && items.ValueKind is System.Text.Json.JsonValueKind.Object
                    ? Read(items)
                    : null,
                Values = schema.TryGetProperty("additionalProperties", out var values) && values.ValueKind is System.Text.Json.JsonValueKind.Object
                    ? Read(values)
                    : null,
                KeepsUnknownFields = IsTrue(schema, "x-kubernetes-preserve-unknown-fields") ||
                                     IsTrue(schema, "additionalProperties"),
                Allowed = schema.TryGetProperty("enum", out var allowed) && allowed.ValueKind is System.Text.Json.JsonValueKind.Array
                    ? [.. allowed.EnumerateArray().Select(each => each.ValueKind is System.Text.Json.JsonValueKind.String
                        ? each.GetString()!
                        : each.GetRawText())]
                    : [],
                Description = DescriptionOf(schema),
            };
        }

        /// <summary>
        /// The schema's own description, or <c>null</c> when it has none or it is empty.
        /// </summary>
        private static string? DescriptionOf(System.Text.Json.JsonElement schema)
        {
            var description = OpenApiSchemas.Text(schema, "description");
            return description is { Length: > 0 } ? description : null;
        }

        /// <summary>
        /// Which component a schema references — by itself, or as the single entry of an <c>allOf</c> with no
        /// <c>properties</c> beside it — or <c>null</c> when it references none.
        /// </summary>
        private static string? Referenced(System.Text.Json.JsonElement schema)
        {
            if (Reference(schema) is { } direct)
            {
                return direct;
            }

            // Any sibling of allOf other than properties does not stop this from being treated as
            // a plain reference.
            return schema.TryGetProperty("allOf", out var all) &&
                   all.ValueKind is System.Text.Json.JsonValueKind.Array &&
                   all.GetArrayLength() is 1 &&
                   !schema.TryGetProperty("properties", out _)
                ? Reference(all[0])
                : null;
        }

        private static string? Reference(System.Text.Json.JsonElement schema)
        {
            // For example, "#/components/schemas/a.b.C" yields "a.b.C". The rest of the pointer is
            // not unescaped.
            return schema.ValueKind is System.Text.Json.JsonValueKind.Object &&
                   schema.TryGetProperty("$ref", out var pointer) &&
                   pointer.ValueKind is System.Text.Json.JsonValueKind.String &&
                   pointer.GetString() is { } text &&
                   text.StartsWith(TheSchemas, StringComparison.Ordinal)
                ? text[TheSchemas.Length..]
                : null;
        }

        private static ManifestValueType? TypeOf(System.Text.Json.JsonElement schema)
        {
            // int-or-string is declared either by its own extension keyword or by the format.
            if (schema.TryGetProperty("x-kubernetes-int-or-string", out var marked) &&
                marked.ValueKind is System.Text.Json.JsonValueKind.True ||
                OpenApiSchemas.Text(schema, "format") is "int-or-string")
            {
                return ManifestValueType.IntegerOrString;
            }

            // Alternatives under oneOf or anyOf that mix a string with an integer or number are an int-or-string too.
            var types = new HashSet<string?>(
                (new[] { "oneOf", "anyOf" })
                    .Where(name => schema.TryGetProperty(name, out var these) && these.ValueKind is System.Text.Json.JsonValueKind.Array)
                    .SelectMany(name => schema.GetProperty(name).EnumerateArray().Select(each => OpenApiSchemas.Text(each, "type"))),
                StringComparer.Ordinal);

            // For example, oneOf [{type: string}, {type: integer}] gives IntegerOrString. These
            // checks run before the plain type, so a string typed with format int-or-string is
            // still IntegerOrString.
            if (types.Contains("string") && (types.Contains("integer") || types.Contains("number")))
            {
                return ManifestValueType.IntegerOrString;
            }

            // A missing or unrecognised type gives null, not Any.
            return OpenApiSchemas.Text(schema, "type") switch
            {
                "object" => ManifestValueType.Object,
                "array" => ManifestValueType.Array,
                "string" => ManifestValueType.String,
                "integer" => ManifestValueType.Integer,
                "number" => ManifestValueType.Number,
                "boolean" => ManifestValueType.Boolean,
                _ => null,
            };
        }

        private static bool IsTrue(System.Text.Json.JsonElement schema, string name)
        {
            // Only the JSON literal true counts; the string "true" does not.
            return schema.TryGetProperty(name, out var value) && value.ValueKind is System.Text.Json.JsonValueKind.True;
        }
    }
}
