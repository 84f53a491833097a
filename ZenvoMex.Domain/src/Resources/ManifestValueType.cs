namespace ZenvoMex.Domain.Resources;

/// <summary>
/// The JSON shape a kind-schema position holds. <see cref="IntegerOrString"/> is
/// Kubernetes' combined integer-or-string shape.
/// </summary>
public enum ManifestValueType
{
    Object,
    Array,
    String,
    /// <summary>
    /// Integer means whole numbers only; Number also admits fractions, as in JSON Schema.
    /// </summary>
    Integer,
    Number,
    Boolean,
    IntegerOrString,
}
