using System.Text.Json;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// Turns a workload's label selector into the text Kubernetes expects
/// ("app=web,tier in (web)"), so a workload's pods can be found by that selector.
/// </summary>
internal static class LabelSelectors
{
    /// <summary>
    /// The selector as label selector text, or null when it picks nothing usable.
    /// </summary>
    public static string? Of(JsonElement selector)
    {
        // A selector that is missing or not an object yields null, so the caller has no selector
        // to search by rather than an empty one.
        if (selector.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        var terms = new List<string>();
        if (selector.TryGetProperty("matchLabels", out var labels) && labels.ValueKind == JsonValueKind.Object)
        {
            terms.AddRange(labels.EnumerateObject().Select(label => label.Name + "=" + label.Value.GetString()));
        }

        if (selector.TryGetProperty("matchExpressions", out var expressions) && expressions.ValueKind == JsonValueKind.Array)
        {
            // Expressions that cannot be turned into text are dropped, so the result may pick more
            // resources than the selector does.
            terms.AddRange(expressions.EnumerateArray().Select(TermOf).OfType<string>());
        }

        // With no terms an empty string would pick every resource, so null is returned instead;
        // terms are joined as "app=web,tier in (web)".
        return terms.Count == 0 ? null : string.Join(',', terms);
    }

    /// <summary>
    /// One match-expression, or null when it cannot be searched.
    /// </summary>
    private static string? TermOf(JsonElement expression)
    {
        var key = TextOf(expression, "key");
        var values = expression.TryGetProperty("values", out var list) && list.ValueKind == JsonValueKind.Array
            ? string.Join(',', list.EnumerateArray().Select(value => value.GetString()))
            : string.Empty;

        // Without a key there is nothing to match, so the expression is skipped whatever its
        // operator.
        if (key is null)
        {
            return null;
        }

        // An operator other than these four yields null and the expression is left out.
        return TextOf(expression, "operator") switch
        {
            "In" => key + " in (" + values + ")",
            "NotIn" => key + " notin (" + values + ")",
            "Exists" => key,
            "DoesNotExist" => "!" + key,
            _ => null,
        };
    }

    private static string? TextOf(JsonElement element, string name)
    {
        return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    }
}
