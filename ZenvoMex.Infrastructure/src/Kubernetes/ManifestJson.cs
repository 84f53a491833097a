/*
 * Turns a parsed manifest tree into a JsonElement, typing values the way a YAML loader would. Of
 * serializes the JsonNode that Node builds recursively: mappings become objects through Object,
 * sequences become arrays in item order, and scalars go through Scalar. Scalar picks a JSON type
 * from the tag, then the quoting style, then a chain of patterns tried in a fixed order. Any other
 * node kind becomes JSON null.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>An opened manifest, as the JSON the cluster's own client speaks, none of it invented.</summary>
internal static partial class ManifestJson
{
    /// <summary>One mapping of a manifest, every field handed over, none of them taken out.</summary>
    public static JsonElement Of(ManifestMapping manifest)
    {
        ArgumentNullException.ThrowIfNull(manifest);

        return JsonSerializer.SerializeToElement(Node(manifest));
    }

    private static JsonNode? Node(ManifestNode node) => node switch
    {
        ManifestMapping mapping => Object(mapping),
        ManifestSequence sequence => new JsonArray([.. sequence.Items.Select(Node)]),
        ManifestScalar scalar => Scalar(scalar),
        _ => null,
    };

    /// <summary>A mapping as an object, one member per field; a later duplicate key overwrites the earlier one.</summary>
    private static JsonObject Object(ManifestMapping mapping)
    {
        JsonObject @object = [];
        foreach (ManifestField field in mapping.Fields)
        {
            // A null from Node still adds the member, with a JSON null value.
            @object[field.Name] = Node(field.Value);
        }

        return @object;
    }

    /// <summary>A scalar as YAML resolves it; the string tag leaves it a string whatever the plain is.</summary>
    private static JsonNode? Scalar(ManifestScalar scalar)
    {
        string representation = scalar.Text;

        switch (scalar.Tag)
        {
            case "tag:yaml.org,2002:str":
                return JsonValue.Create(representation);

            case "tag:yaml.org,2002:null":
                return null;
        }

        // Quoted and block scalars keep their text, so a quoted 'true' or '10' stays a string.
        if (!scalar.IsPlain)
        {
            return JsonValue.Create(representation);
        }

        if (scalar.IsNull)
        {
            return null;
        }

        // The patterns run in the order booleans, decimals, based integers, floats, and the first
        // match wins; y, yes and on count as true, and n, no and off count as false.
        if (True().IsMatch(representation))
        {
            return JsonValue.Create(true);
        }

        if (False().IsMatch(representation))
        {
            return JsonValue.Create(false);
        }

        // Underscores are dropped before parsing, so 1_000 becomes 1000. A leading zero fails this
        // pattern, so 007 matches nothing later and stays a string. A value past the range of long
        // fails TryParse and also ends as a string.
        if (Decimal().IsMatch(representation) && long.TryParse(
            representation.Replace("_", string.Empty, StringComparison.Ordinal),
            NumberStyles.AllowLeadingSign,
            CultureInfo.InvariantCulture,
            out long @long))
        {
            return JsonValue.Create(@long);
        }

        System.Text.RegularExpressions.Match based = Based().Match(representation);
        if (based.Success)
        {
            string digits = based.Groups["digits"].Value.Replace("_", string.Empty, StringComparison.Ordinal);
            // Only x or X selects base 16, and o or O selects 8, so 0x1F gives 31 and -0o17 gives
            // -15.
            int radix = based.Groups["base"].Value is "x" or "X" ? 16 : 8;

            try
            {
                long value = Convert.ToInt64(digits, radix);
                return JsonValue.Create(based.Groups["sign"].Value == "-" ? -value : value);
            }
            catch (Exception exception) when (exception is FormatException or OverflowException or ArgumentException)
            {
                // Digits that Convert.ToInt64 rejects, such as 9 after 0o, leave the scalar as its
                // text.
                return JsonValue.Create(representation);
            }
        }

        // A float needs digits after a point, or an exponent: .5 and 1e3 parse, while 1. stays a
        // string.
        if (Float().IsMatch(representation)
            && double.TryParse(representation, NumberStyles.Float, CultureInfo.InvariantCulture, out double @double))
        {
            return JsonValue.Create(@double);
        }

        return JsonValue.Create(representation);
    }

    [System.Text.RegularExpressions.GeneratedRegex(
        "^(true|True|TRUE|yes|Yes|YES|y|Y|on|On|ON)$")]
    private static partial System.Text.RegularExpressions.Regex True();

    [System.Text.RegularExpressions.GeneratedRegex(
        "^(false|False|FALSE|no|No|NO|n|N|off|Off|OFF)$")]
    private static partial System.Text.RegularExpressions.Regex False();

    [System.Text.RegularExpressions.GeneratedRegex(
        "^[-+]?(0|[1-9][0-9_]*)$")]
    private static partial System.Text.RegularExpressions.Regex Decimal();

    [System.Text.RegularExpressions.GeneratedRegex(
        "^(?<sign>[-+]?)0(?<base>[oOxX])(?<digits>[0-9a-fA-F_]+)$")]
    private static partial System.Text.RegularExpressions.Regex Based();

    [System.Text.RegularExpressions.GeneratedRegex(
        "^[-+]?([0-9][0-9_]*)?\\.[0-9]+([eE][-+]?[0-9]+)?$|^[-+]?[0-9]+[eE][-+]?[0-9]+$")]
    private static partial System.Text.RegularExpressions.Regex Float();
}
