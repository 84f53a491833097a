using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Jalronor.Sdk.Security.Signatures;

/// <summary>
/// A compact signed envelope, <c>head.body.signature</c>, each part unpadded Base64Url. The head is
/// JSON naming the algorithm (<c>alg</c>, ES256: ECDSA P-256 over SHA-256, the signature as r‖s) and
/// the key (<c>kid</c>); the signature covers the ASCII text <c>head.body</c>.
/// </summary>
public static class SignedEnvelope
{
    private const string Algorithm = "ES256";

    /// <summary>The body of <paramref name="token"/>, when it is signed by one of <paramref name="keys"/>.</summary>
    /// <returns><c>false</c>, with an empty body, for anything that is not an envelope, names
    /// another algorithm or an untrusted key, or whose signature does not verify.</returns>
    public static bool TryOpen(string? token, TrustedKeys keys, out byte[] body)
    {
        ArgumentNullException.ThrowIfNull(keys);
        body = [];
        if (token?.Split('.') is not [{ Length: > 0 } head, { Length: > 0 } content, { Length: > 0 } signature] ||
            !Base64Url.IsValid(head.AsSpan()) || !Base64Url.IsValid(content.AsSpan()) ||
            !Base64Url.IsValid(signature.AsSpan()))
            return false;

        if (KeyIdOf(Base64Url.DecodeFromChars(head.AsSpan())) is not { } keyId ||
            !keys.TryFind(keyId, out var publicKey))
            return false;

        try
        {
            using var key = ECDsa.Create();
            key.ImportSubjectPublicKeyInfo(publicKey, out _);
            if (!key.VerifyData(Encoding.ASCII.GetBytes(head + "." + content),
                    Base64Url.DecodeFromChars(signature.AsSpan()), HashAlgorithmName.SHA256,
                    DSASignatureFormat.IeeeP1363FixedFieldConcatenation))
                return false;
        }
        catch (CryptographicException)
        {
            return false;
        }

        body = Base64Url.DecodeFromChars(content.AsSpan());
        return true;
    }

    /// <summary>The key the head names, when it names the one algorithm taken.</summary>
    private static string? KeyIdOf(byte[] head)
    {
        try
        {
            using var document = JsonDocument.Parse(head);
            var root = document.RootElement;
            return root.ValueKind == JsonValueKind.Object &&
                   root.TryGetProperty("alg", out var algorithm) &&
                   algorithm.ValueKind == JsonValueKind.String &&
                   string.Equals(algorithm.GetString(), Algorithm, StringComparison.Ordinal) &&
                   root.TryGetProperty("kid", out var keyId) && keyId.ValueKind == JsonValueKind.String
                ? keyId.GetString()
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
