using System.Collections.Generic;
using System.Linq;

namespace ZenvoMex.Domain.Resources;

/// <summary>
/// A mapping of a manifest: its fields, in source order.
/// </summary>
public sealed record ManifestMapping : ManifestNode
{
    /// <summary>The fields, in source order.</summary>
    public required IReadOnlyList<ManifestField> Fields { get; init; }

    /// <summary>The value of the first field with this name, compared ordinally, or null when there is none.</summary>
    public ManifestNode? this[string name] =>
        Fields.FirstOrDefault(field => string.Equals(field.Name, name, StringComparison.Ordinal))?.Value;

    /// <summary>
    /// The same mapping with the field of this name set to <paramref name="value"/>: in its place
    /// when the mapping has it, otherwise last.
    /// </summary>
    public ManifestMapping With(string name, ManifestNode value)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(value);

        var fields = Fields.ToList();
        var at = fields.FindIndex(field => string.Equals(field.Name, name, StringComparison.Ordinal));
        if (at < 0)
        {
            fields.Add(new ManifestField { Name = name, Value = value });
        }
        else
        {
            fields[at] = fields[at] with { Value = value };
        }

        return this with { Fields = fields.AsReadOnly() };
    }

    /// <summary>The same mapping without the fields of these names.</summary>
    public ManifestMapping Without(params string[] names)
    {
        ArgumentNullException.ThrowIfNull(names);
        return this with { Fields = Fields.Where(field => !names.Contains(field.Name, StringComparer.Ordinal)).ToList().AsReadOnly() };
    }
}
