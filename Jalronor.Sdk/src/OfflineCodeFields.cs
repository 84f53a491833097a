using System.Buffers.Binary;
using System.Text;

namespace Jalronor.Sdk;

/// <summary>
/// The fields of the offline codes: a product's name as a length of one byte and its UTF-8 bytes,
/// a machine's id as the 32 bytes of its printable (lowercase hex), numbers big-endian.
/// </summary>
public static class OfflineCodeFields
{
    const int IdLength = 32;

    /// <summary>A product's name as its length (one byte) followed by its UTF-8 bytes; the length itself is not included.</summary>
    public static byte[] ProductBytes(string product)
    {
        var bytes = Encoding.UTF8.GetBytes(product);
        if (bytes.Length is 0 or > byte.MaxValue)
        {
            throw new ArgumentException("A product's name takes 1 to 255 UTF-8 bytes.", nameof(product));
        }

        return bytes;
    }

    /// <summary>The 32 bytes of a machine id's printable.</summary>
    public static byte[] IdOf(string printable, string paramName)
    {
        try
        {
            var bytes = Convert.FromHexString(printable);
            if (bytes.Length == IdLength) return bytes;
        }
        catch (FormatException)
        {
        }

        throw new ArgumentException("A machine id is 64 hexadecimal digits.", paramName);
    }

    /// <summary>Reads a payload's fields in order; each read gives null once the payload runs short.</summary>
    public sealed class Reader(byte[] payload)
    {
        int at;

        public bool AtTheEnd => at == payload.Length;

        public byte? Byte() => Bytes(1) is { } one ? one[0] : null;

        public byte[]? Bytes(int count)
        {
            if (count < 0 || payload.Length - at < count) return null;
            var bytes = payload.AsSpan(at, count).ToArray();
            at += count;
            return bytes;
        }

        public string? Product()
        {
            if (Byte() is not { } length || length == 0 || Bytes(length) is not { } bytes) return null;
            try
            {
                return new UTF8Encoding(false, true).GetString(bytes);
            }
            catch (DecoderFallbackException)
            {
                return null;
            }
        }

        public string? Id() => Bytes(IdLength) is { } bytes ? Convert.ToHexStringLower(bytes) : null;

        public long? Int64() => Bytes(8) is { } bytes ? BinaryPrimitives.ReadInt64BigEndian(bytes) : null;
    }
}
