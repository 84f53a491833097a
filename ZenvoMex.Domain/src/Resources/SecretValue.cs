namespace ZenvoMex.Domain.Resources;

/// <summary>One <c>data</c> entry of a <c>Secret</c>, which is what the detail screen holds while the user reads it.</summary>
/// <remarks>Carried as <see cref="string"/> and never as bytes, because every place it ends up is a string.
/// The bytes exist only inside <see cref="SecretData.Decode"/>.</remarks>
public sealed record SecretValue
{
    /// <summary>The value, decoded.</summary>
    /// <remarks>When <see cref="IsBinary"/> is set this is not the decoded bytes but the stored <c>base64</c> value unchanged, because the bytes do not decode as text that can be shown.</remarks>
    public required string Text { get; init; }

    /// <summary>Whether the value could not be shown as text.</summary>
    public required bool IsBinary { get; init; }
}
