using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using Jalronor.Sdk;

namespace Jalronor.Sdk.Entitlements.Contracts.Licenses;

/// <summary>
/// The offline deactivation code: the record made on a machine when its license is put down without a service to record the change.
/// The raw payload, in order, all big-endian:
/// <list type="bullet">
/// <item>the version — <c>1</c>.</item>
/// <item>the kind — <c>68</c> (D), so a code of a different operation is never read as a deactivation.</item>
/// <item>the product's name, as a length of one byte and then its UTF-8 bytes.</item>
/// <item>the machine's id, as 32 bytes derived from its printable.</item>
/// <item>the license's id, as its sixteen bytes.</item>
/// <item>the moment, as a <c>long</c> of seconds since 1970.</item>
/// </list>
/// </summary>
public sealed record DeactivationCode
{
    /// <summary>The version this SDK writes a code as and reads a code as.</summary>
    public const byte Version = 1;

    /// <summary>The kind kept in a code's second byte — D.</summary>
    const byte Kind = (byte)'D';

    /// <summary>The name of the product whose license is put down.</summary>
    public required string Product { get; init; }

    /// <summary>The printable of the machine's id.</summary>
    public required string Machine { get; init; }

    /// <summary>The id of the license put down.</summary>
    public required Guid LicenseId { get; init; }

    /// <summary>When the license is put down.</summary>
    public required DateTimeOffset DeactivatedOn { get; init; }

    /// <summary>Writes the offline code as its text.</summary>
    public string Write()
    {
        var product = OfflineCodeFields.ProductBytes(Product);
        var machine = OfflineCodeFields.IdOf(Machine, nameof(Machine));
        var payload = new List<byte>(3 + product.Length + 32 + 8) { Version, Kind, (byte)product.Length };
        var moment = new byte[8];
        // Only whole seconds are kept, and the offset is lost. For example, 12:00:00.750 +02:00
        // reads back as 10:00:00 +00:00.
        BinaryPrimitives.WriteInt64BigEndian(moment, DeactivatedOn.ToUnixTimeSeconds());
        payload.AddRange(product);
        payload.AddRange(machine);
        // The big-endian byte order must match the Guid constructor in TryRead, or the id reads
        // back scrambled.
        payload.AddRange(LicenseId.ToByteArray(bigEndian: true));
        payload.AddRange(moment);
        return LicenseText.Write(payload.ToArray());
    }

    /// <summary>Reads a code's text, or withholds it when there is none, or it is not one of this version with these fields.</summary>
    public static bool TryRead(string text, out DeactivationCode? code)
    {
        code = null;
        if (!LicenseText.TryRead(text, out var payload)) return false;
        var fields = new OfflineCodeFields.Reader(payload);
        // The version is checked before the kind, and a mismatch on either rejects the code.
        if (fields.Byte() is not Version || fields.Byte() is not (byte)Kind) return false;
        if (fields.Product() is not { } product || fields.Id() is not { } machine) return false;
        // Trailing bytes after the moment reject the code, so a longer payload is never read as
        // this version.
        if (fields.Bytes(16) is not { } licenseId || fields.Int64() is not { } moment || !fields.AtTheEnd)
        {
            return false;
        }

        // FromUnixTimeSeconds throws outside this range, so out-of-range seconds become a false
        // return instead of an exception.
        if (moment < DateTimeOffset.MinValue.ToUnixTimeSeconds() ||
            moment > DateTimeOffset.MaxValue.ToUnixTimeSeconds())
        {
            return false;
        }

        code = new DeactivationCode
        {
            Product = product,
            Machine = machine,
            LicenseId = new Guid(licenseId, bigEndian: true),
            DeactivatedOn = DateTimeOffset.FromUnixTimeSeconds(moment),
        };
        return true;
    }
}
