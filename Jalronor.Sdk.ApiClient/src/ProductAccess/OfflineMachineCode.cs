using System.Buffers.Text;
using System.Text;
using Jalronor.Sdk.Entitlements.Contracts.Licenses;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>
/// The offline machine code: what a machine with no path to the API hands over to be given a
/// license key for it. The raw payload, in order, written as a <see cref="LicenseText"/>:
/// <list type="bullet">
/// <item>the version — <c>1</c>.</item>
/// <item>the kind — <c>65</c> (A), so a code of a different operation is never read as an activation.</item>
/// <item>the product's name, as a length of one byte and then its UTF-8 bytes.</item>
/// <item>the machine's id, as 32 bytes derived from its printable.</item>
/// <item>the nonce, as its sixteen bytes.</item>
/// <item>the machine's name, as a length of one byte and then its UTF-8 bytes; a length of 0 when there is none.</item>
/// </list>
/// </summary>
public sealed record OfflineMachineCode
{
    /// <summary>The version this SDK writes a code as.</summary>
    public const byte Version = 1;

    /// <summary>The kind kept in a code's second byte — A.</summary>
    const byte Kind = (byte)'A';

    const int NonceLength = 16;

    /// <summary>The name of the product a key is asked for.</summary>
    public required string Product { get; init; }

    /// <summary>The printable of the machine's id.</summary>
    public required string Machine { get; init; }

    /// <summary>The nonce the key must answer, sixteen bytes in Base64Url.</summary>
    public required string Nonce { get; init; }

    /// <summary>What the machine is called by the person who sits at it.</summary>
    public string? MachineName { get; init; }

    /// <summary>Writes the offline code as its text.</summary>
    public string Write()
    {
        var product = OfflineCodeFields.ProductBytes(Product);
        var machine = OfflineCodeFields.IdOf(Machine, nameof(Machine));
        if (!Base64Url.IsValid(Nonce.AsSpan(), out var length) || length != NonceLength)
            throw new ArgumentException("A nonce is sixteen bytes in Base64Url.", nameof(Nonce));
        var name = NameBytes(MachineName);
        var payload = new List<byte>(4 + product.Length + 32 + NonceLength + name.Length)
            { Version, Kind, (byte)product.Length };
        payload.AddRange(product);
        payload.AddRange(machine);
        payload.AddRange(Base64Url.DecodeFromChars(Nonce.AsSpan()));
        payload.Add((byte)name.Length);
        payload.AddRange(name);
        return LicenseText.Write(payload.ToArray());
    }

    /// <summary>
    /// The name cut to the longest run of whole characters that fits in 255 UTF-8 bytes.
    /// </summary>
    private static byte[] NameBytes(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return [];
        var text = name;
        while (Encoding.UTF8.GetByteCount(text) > byte.MaxValue)
            text = text[..^(char.IsLowSurrogate(text[^1]) && text.Length > 1 ? 2 : 1)];
        return Encoding.UTF8.GetBytes(text);
    }
}
