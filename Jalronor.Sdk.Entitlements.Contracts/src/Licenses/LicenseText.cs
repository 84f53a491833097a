using System.Security.Cryptography;
using System.Text;

namespace Jalronor.Sdk.Entitlements.Contracts.Licenses;

/// <summary>
///   A signed license in the form it is given to a person to carry around: groups of letters and digits
///   separated by hyphens. What reads it back reads what a person would rather have meant — Crockford's
///   base32 reads I and L as 1, and O as 0, which spares a person the confusion those glyphs cause — so
///   some are left out of the alphabet.
/// </summary>
public static class LicenseText
{
    /// <summary>
    ///   How many letters and digits go in each group.
    /// </summary>
    public const int GroupLength = 5;

    /// <summary>
    ///   How many bytes of check go at the end of the signed body before it is written out. This is not
    ///   the integrity check and does not detect forgery: the signature is. These catch a transcription
    ///   slip before a signature is looked at.
    /// </summary>
    public const int ChecksumLength = 4;

    /// <summary>
    ///   Crockford's base32: ten digits and twenty-two letters, one for each of the thirty-two values. No
    ///   I, L, O or U among them, which is the point.
    /// </summary>
    private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

    /// <summary>
    ///   The signed token as text, grouped for a person to read.
    /// </summary>
    public static string Write(ReadOnlySpan<byte> body)
    {
        // The body comes first, then the first four bytes of its SHA-256. A 10-byte body becomes
        // 14 bytes, or 112 bits, which is 23 characters written as four groups of five and one of
        // three.
        byte[] bytes = new byte[body.Length + ChecksumLength];
        body.CopyTo(bytes);
        ChecksumOf(body).CopyTo(bytes.AsSpan(body.Length));

        string encoded = Encode(bytes);

        // Room for one hyphen per five characters, which is one more than needed when the length
        // divides by five.
        var builder = new StringBuilder(encoded.Length + (encoded.Length / GroupLength));

        for (int index = 0; index < encoded.Length; index++)
        {
            if (index > 0 && index % GroupLength == 0)
            {
                builder.Append('-');
            }

            builder.Append(encoded[index]);
        }

        return builder.ToString();
    }

    /// <summary>
    ///   Reads a license as it was written, or nothing where it is not one: a character outside the
    ///   alphabet, or a check over it that does not hold. What is returned when this is true is the body
    ///   alone, stripped of that check — which is not proof the license is genuine, because the signature
    ///   inside it is what is.
    /// </summary>
    public static bool TryRead(string? text, out byte[] body)
    {
        body = [];

        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        byte[]? bytes = Decode(text);

        // At least one body byte must precede the check, so four bytes or fewer cannot be a
        // license.
        if (bytes == null || bytes.Length <= ChecksumLength)
        {
            return false;
        }

        var signed = bytes.AsSpan(0, bytes.Length - ChecksumLength);

        if (!ChecksumOf(signed).SequenceEqual(bytes.AsSpan(signed.Length)))
        {
            return false;
        }

        body = signed.ToArray();

        return true;
    }

    private static byte[] ChecksumOf(ReadOnlySpan<byte> body)
    {
        return SHA256.HashData(body)[..ChecksumLength];
    }

    /// <summary>
    ///   Five bits to a character. A token that does not divide into five bits ends on one holding its
    ///   rest among zeroes.
    /// </summary>
    private static string Encode(ReadOnlySpan<byte> bytes)
    {
        var builder = new StringBuilder((bytes.Length * 8 + 4) / 5);

        int buffer = 0;
        int bits = 0;

        foreach (byte value in bytes)
        {
            // Bits shifted past the top of the int are never read. At most twelve bits are ever
            // pending, and the mask of 31 picks only the five wanted.
            buffer = (buffer << 8) | value;
            bits += 8;

            while (bits >= 5)
            {
                bits -= 5;
                builder.Append(Alphabet[(buffer >> bits) & 31]);
            }
        }

        if (bits > 0)
        {
            // Two bits left over, say 1 and 0, go out as 10000, which is the value 16.
            builder.Append(Alphabet[(buffer << (5 - bits)) & 31]);
        }

        return builder.ToString();
    }

    private static byte[]? Decode(string text)
    {
        var bytes = new List<byte>(text.Length * 5 / 8);

        int buffer = 0;
        int bits = 0;

        foreach (char character in text)
        {
            // Grouping is ignored, so a license typed without hyphens, or with spaces instead,
            // reads the same.
            if (character == '-' || char.IsWhiteSpace(character))
            {
                continue;
            }

            int? value = ValueOf(character);

            if (value == null)
            {
                return null;
            }

            // At most twelve bits are pending here, so keeping sixteen loses none of them.
            buffer = ((buffer << 5) | value.Value) & 0xFFFF;
            bits += 5;

            if (bits >= 8)
            {
                bits -= 8;
                bytes.Add((byte) (buffer >> bits));
            }
        }

        // What a token that divided into five bits evenly ends on is nothing over; one that did not is
        // all zeroes over, which is what Encode pads with. Anything else is not a genuine token.
        return bits < 5 && (buffer & ((1 << bits) - 1)) == 0 ? [.. bytes] : null;
    }

    private static int? ValueOf(char character)
    {
        // Lower case reads as upper. U is not in the alphabet, so it makes the whole text
        // unreadable.
        char value = char.ToUpperInvariant(character);

        return value switch
        {
            'I' or 'L' => 1,
            'O' => 0,
            _ => Alphabet.IndexOf(value, StringComparison.Ordinal) is >= 0 and var index ? index : null
        };
    }
}
