namespace Jalronor.Sdk.Security.Signatures;

/// <summary>The public keys a <see cref="SignedEnvelope"/> is opened with, each under its key id.</summary>
/// <remarks>No key can be added from outside: a set holds only what it was made with, and
/// <see cref="None"/> holds nothing, so every envelope is refused with it.</remarks>
public sealed class TrustedKeys
{
    /// <summary>The set with no key in it.</summary>
    public static TrustedKeys None { get; } = new(new Dictionary<string, byte[]>(StringComparer.Ordinal));

    /// <summary>Each key's SubjectPublicKeyInfo, under its key id.</summary>
    private readonly IReadOnlyDictionary<string, byte[]> _keys;

    private TrustedKeys(IReadOnlyDictionary<string, byte[]> keys) => _keys = keys;

    /// <summary>The public key named <paramref name="keyId"/>, when it is trusted.</summary>
    internal bool TryFind(string? keyId, out byte[] publicKey)
    {
        publicKey = [];
        if (keyId is null || !_keys.TryGetValue(keyId, out var found))
            return false;
        publicKey = found;
        return true;
    }
}
