using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Entitlements.Contracts.Licenses;

/// <summary>
///   The members a license carries: what it grants and how long it is good for.
/// </summary>
public sealed record LicenseClaims
{
    /// <summary>
    /// Only the converter is set, so member names come from the attributes alone and every
    /// DateTimeOffset member, IssuedOn and ExpiresOn, is written as whole Unix seconds.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        Converters = { new UnixSecondsConverter() }
    };

    /// <summary>
    ///   The account the license is granted to.
    /// </summary>
    [JsonPropertyName("ten")]
    public required Guid Tenant { get; init; }

    /// <summary>
    ///   The user the license is granted to, within that account.
    /// </summary>
    [JsonPropertyName("usr")]
    public required Guid User { get; init; }

    /// <summary>
    ///   The product the license is for, by its stable identifier.
    /// </summary>
    [JsonPropertyName("prd")]
    public required string Product { get; init; }

    /// <summary>
    ///   The plan it was bought under. Carries no authority: it is <see cref="Features" /> that grants.
    /// </summary>
    [JsonPropertyName("pln")]
    public string? PlanId { get; init; }

    /// <summary>
    ///   What the license grants, by feature identifier.
    /// </summary>
    [JsonPropertyName("fea")]
    public required IReadOnlyList<string> Features { get; init; }

    /// <summary>
    ///   The machine the license was issued to, as the client named it.
    /// </summary>
    [JsonPropertyName("mch")]
    public required string Machine { get; init; }

    /// <summary>
    ///   The nonce the client supplied, echoed back exactly.
    /// </summary>
    [JsonPropertyName("non")]
    public required string Nonce { get; init; }

    /// <summary>
    ///   When the token was issued.
    /// </summary>
    [JsonPropertyName("iat")]
    public required DateTimeOffset IssuedOn { get; init; }

    /// <summary>
    ///   When it stops being good.
    /// </summary>
    [JsonPropertyName("exp")]
    public required DateTimeOffset ExpiresOn { get; init; }

    /// <summary>
    ///   The seat on the device the token was issued under, when it was issued under one.
    /// </summary>
    [JsonPropertyName("lid"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Guid? LicenseId { get; init; }

    /// <summary>
    ///   How the token was issued: nothing when online, and <c>offline</c> when without the service's
    ///   involvement, which is what <see cref="IsOffline" /> reads.
    /// </summary>
    [JsonPropertyName("act"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Activation { get; init; }

    /// <summary>
    ///   The person the token is reported as having been given to, when it is offline. Nothing when it is
    ///   not offline.
    /// </summary>
    [JsonPropertyName("hld"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Holder { get; init; }

    /// <summary>
    ///   Whether the token was issued without the service's involvement.
    /// </summary>
    [JsonIgnore]
    public bool IsOffline => string.Equals(Activation, "offline", StringComparison.Ordinal);

    /// <summary>
    ///   Reads a payload back, or nothing where it is not one this reads.
    /// </summary>
    public static LicenseClaims? Read(ReadOnlySpan<byte> payload)
    {
        try
        {
            // Malformed JSON, a missing required member and an instant that is not a whole number
            // all surface as JsonException. A payload that is the JSON literal null also returns
            // null.
            return JsonSerializer.Deserialize<LicenseClaims>(payload, Json);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    ///   This payload as its UTF-8 bytes.
    /// </summary>
    public byte[] Write()
    {
        // LicenseId, Activation and Holder are left out when null, while PlanId is written as
        // null. IsOffline is never written, since it is derived from Activation.
        return JsonSerializer.SerializeToUtf8Bytes(this, Json);
    }

    // An instant is written as whole seconds of Unix time, with nothing about time zones to agree on.
    private sealed class UnixSecondsConverter : JsonConverter<DateTimeOffset>
    {
        public override DateTimeOffset Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            // A fraction such as 1.5, a number beyond the range of long, or a quoted string is
            // refused.
            if (reader.TokenType != JsonTokenType.Number || !reader.TryGetInt64(out long seconds))
            {
                throw new JsonException("An instant of a license is written as whole seconds of Unix time.");
            }

            // The instant comes back with an offset of zero, whatever offset it had when written.
            return DateTimeOffset.FromUnixTimeSeconds(seconds);
        }

        public override void Write(
            Utf8JsonWriter writer,
            DateTimeOffset value,
            JsonSerializerOptions options)
        {
            // Any fraction of a second is dropped, so 12.7 seconds past a minute reads back as 12.
            // An instant read back can be up to a second earlier than the one written.
            writer.WriteNumberValue(value.ToUnixTimeSeconds());
        }
    }
}
