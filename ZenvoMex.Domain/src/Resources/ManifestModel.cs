/*
 * Checks a parsed manifest tree against a schema by walking it recursively and adding every
 * problem to one shared list, then sorting that list by where each problem starts. Of starts the
 * walk. Check picks the expected type, CheckFields descends into field schemas and reports unknown
 * or missing fields, and CheckAllowed tests scalar text against allowed values. A scalar's type
 * comes from its explicit YAML tag or, for plain scalars, from regex patterns that include YAML
 * 1.1 forms such as yes and off.
 */
using System.Collections.Generic;

namespace ZenvoMex.Domain.Resources;

// --- Schema and validation ---------------------------------------------------

/// <summary>
/// The fields, values, items, and allowed values one schema position describes.
/// </summary>
public sealed record ManifestSuggestions
{
    /// <summary>The position in the manifest the items belong to.</summary>
    public required ManifestPosition From { get; init; }

    /// <summary>The suggested fields, values, items, or allowed values.</summary>
    public required IReadOnlyList<ManifestSuggestion> Items { get; init; }
}

/// <summary>A kind's api version and kind.</summary>
public sealed record ManifestTypeName
{
    /// <summary>The api version, such as <c>apps/v1</c>.</summary>
    public required string ApiVersion { get; init; }

    /// <summary>The kind name.</summary>
    public required string Kind { get; init; }
}

/// <summary>Schema validation for a parsed manifest.</summary>
public static partial class ManifestValidation
{
    /// <summary>The problems in <paramref name="document"/> against <paramref name="schema"/>, in the order they appear.</summary>
    public static IReadOnlyList<ManifestProblem> Of(ManifestNode document, ManifestSchema schema)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(schema);
        var problems = new List<ManifestProblem>();
        Check(document, schema, problems);
        var ordered = new List<ManifestProblem>();
        // LINQ OrderBy/ThenBy is a stable sort, so problems that start at the same line and column
        // keep the order the walk found them.
        ordered.AddRange(System.Linq.Enumerable.ThenBy(
            System.Linq.Enumerable.OrderBy(problems, problem => problem.Span.Start.Line),
            problem => problem.Span.Start.Column));
        return ordered.AsReadOnly();
    }

    private static void Check(ManifestNode node, ManifestSchema schema, List<ManifestProblem> problems)
    {
        // A null satisfies every type; whether the field is required is what keeps it honest.
        if (node is ManifestScalar { IsNull: true }) return;

        // A schema with no type but with properties is treated as an object. A schema with neither
        // gets no type check, and only the allowed-values check runs.
        var expected = schema.Type ?? (schema.Properties.Count > 0 ? ManifestValueType.Object : (ManifestValueType?)null);
        if (expected is { } type)
        {
            switch (type)
            {
                // A node of the wrong shape falls through to default. For example, a sequence
                // where Object is expected reports WrongType and is not descended into.
                case ManifestValueType.Object when node is ManifestMapping mapping:
                    CheckFields(mapping, schema, problems);
                    return;
                case ManifestValueType.Array when node is ManifestSequence sequence:
                    // When the schema gives no item schema, each element is checked against
                    // ManifestSchema.Any.
                    foreach (var item in sequence.Items) Check(item, schema.Items ?? ManifestSchema.Any, problems);
                    return;
                // Only a correctly typed scalar breaks out to CheckAllowed. Objects and arrays
                // return early, so allowed values never apply to them.
                case not ManifestValueType.Object and not ManifestValueType.Array when node is ManifestScalar scalar && Reads(scalar, type):
                    break;
                default:
                    WrongType(node, type, problems);
                    return;
            }
        }

        CheckAllowed(node, schema, problems);
    }

    private static void CheckFields(ManifestMapping mapping, ManifestSchema schema, List<ManifestProblem> problems)
    {
        foreach (var field in mapping.Fields)
        {
            // Named properties win first. Any other key goes to the Values schema if one exists.
            // Only then is an unknown key warned about, and only when the schema declares
            // properties, does not keep unknown fields, and the key has a span.
            if (schema.Properties.TryGetValue(field.Name, out var named))
            {
                Check(field.Value, named, problems);
            }
            else if (schema.Values is { } values)
            {
                Check(field.Value, values, problems);
            }
            else if (!schema.KeepsUnknownFields && schema.Properties.Count > 0 && field.NameSpan is { } nameSpan)
            {
                problems.Add(new ManifestProblem
                {
                    Kind = ManifestProblemKind.UnknownField,
                    Severity = ManifestProblemSeverity.Warning,
                    Span = nameSpan,
                    Subject = field.Name,
                });
            }
        }

        // Missing fields are reported at the mapping's head. If there is no head span, no
        // missing-field problems are added at all.
        if (Head(mapping) is not { } span) return;
        // A required name counts as missing when the mapping indexer returns null for it.
        foreach (var required in System.Linq.Enumerable.Where(schema.Required, required => mapping[required] is null))
        {
            problems.Add(new ManifestProblem
            {
                Kind = ManifestProblemKind.MissingField,
                Severity = ManifestProblemSeverity.Error,
                Span = span,
                Subject = required,
            });
        }
    }

    private static void CheckAllowed(ManifestNode node, ManifestSchema schema, List<ManifestProblem> problems)
    {
        // Nothing is checked when the allowed list is empty, the node is not a scalar, or it has
        // no span to point at.
        if (schema.Allowed.Count == 0 || node is not ManifestScalar scalar || node.Span is not { } span) return;
        // The comparison is ordinal, so "Yes" does not match an allowed "yes".
        if (schema.Allowed.Contains(scalar.Text, System.StringComparer.Ordinal)) return;

        problems.Add(new ManifestProblem
        {
            Kind = ManifestProblemKind.NotAllowed,
            Severity = ManifestProblemSeverity.Error,
            Span = span,
            Subject = scalar.Text,
            Allowed = schema.Allowed,
        });
    }

    private static void WrongType(ManifestNode node, ManifestValueType expected, List<ManifestProblem> problems)
    {
        // A node without a span is skipped silently rather than reported.
        if (Head(node) is not { } span) return;
        problems.Add(new ManifestProblem
        {
            Kind = ManifestProblemKind.WrongType,
            Severity = ManifestProblemSeverity.Error,
            Span = span,
            Expected = expected,
        });
    }

    // The head of a node: its first written part, or the node's own span when it has none.
    private static ManifestSpan? Head(ManifestNode node)
    {
        // For a mapping whose first field is replicas: 3, the head is the span of the key
        // replicas. A sequence uses its first item's head, recursively, and an empty one falls
        // back to its own span.
        if (node is ManifestMapping { Fields: [var first, ..] } && first.NameSpan is { } name) return name;
        if (node is ManifestSequence { Items: [var item, ..] }) return Head(item);
        return node.Span;
    }

    // What the scalar reads as: the tag when one was written, otherwise what the style and text imply.
    private static bool Reads(ManifestScalar scalar, ManifestValueType type)
    {
        var kind = ReadAs(scalar);
        // IntegerOrString accepts any scalar, and Number also accepts integers, so a plain 3
        // passes a Number schema.
        return type switch
        {
            ManifestValueType.IntegerOrString => true,
            ManifestValueType.String => kind == Read.Text,
            ManifestValueType.Integer => kind == Read.Integer,
            ManifestValueType.Number => kind == Read.Integer || kind == Read.Number,
            ManifestValueType.Boolean => kind == Read.Boolean,
            _ => false,
        };
    }

    private enum Read { Text, Integer, Number, Boolean }

    private static Read ReadAs(ManifestScalar scalar)
    {
        switch (scalar.Tag)
        {
            case "tag:yaml.org,2002:str":   return Read.Text;
            case "tag:yaml.org,2002:int":   return Read.Integer;
            case "tag:yaml.org,2002:float": return Read.Number;
            case "tag:yaml.org,2002:bool":  return Read.Boolean;
            // Any other written tag reads as text.
            case not null:                  return Read.Text;
        }

        // Quoted or other non-plain scalars are always text, so "3" in quotes fails an Integer
        // schema.
        if (!scalar.IsPlain) return Read.Text;
        var text = scalar.Text;
        // Integer is tried before Float, so 10 reads as Integer, 1.5 as Number, yes as Boolean,
        // and anything else as Text.
        if (Integer().IsMatch(text)) return Read.Integer;
        if (Float().IsMatch(text)) return Read.Number;
        return Boolean().IsMatch(text) ? Read.Boolean : Read.Text;
    }

    /// <summary>
    /// Optional sign followed by binary with 0b, octal with 0 or 0o, hex with 0x, or decimal
    /// digits, with underscores allowed between digits.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("^[-+]?(0b[01_]+|0o?[0-7_]+|0x[0-9a-fA-F_]+|[0-9][0-9_]*)$")]
    private static partial System.Text.RegularExpressions.Regex Integer();

    /// <summary>
    /// Matches decimals containing a dot with an optional exponent, digits with a required
    /// exponent, signed .inf, and .nan.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^([-+]?([0-9][0-9_]*)?\.[0-9_]*([eE][-+]?[0-9]+)?|[-+]?[0-9][0-9_]*[eE][-+]?[0-9]+|[-+]?\.(inf|Inf|INF)|\.(nan|NaN|NAN))$")]
    private static partial System.Text.RegularExpressions.Regex Float();

    /// <summary>
    /// Matches y/n, yes/no, true/false and on/off, each in lower, capitalised or upper case.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("^(y|Y|yes|Yes|YES|n|N|no|No|NO|true|True|TRUE|false|False|FALSE|on|On|ON|off|Off|OFF)$")]
    private static partial System.Text.RegularExpressions.Regex Boolean();
}
