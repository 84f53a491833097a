/*
 * Checks that licence text and deactivation codes read back exactly what was written. Reading
 * ignores letter case and catches a single changed character. A deactivation code reads back equal
 * to the original. Reading rejects a licence text that is not a deactivation code, and writing
 * rejects a machine value that is not hex.
 */
using Jalronor.Sdk.Entitlements.Contracts.Licenses;

namespace Jalronor.Sdk.Tests;

public class OfflineCodeTests
{
    /// <summary>
    /// 64 hex characters, the form Write accepts for Machine.
    /// </summary>
    static readonly string Machine = new('a', 64);

    [Fact]
    public void A_licence_text_reads_back_and_a_slip_in_it_is_caught()
    {
        var text = LicenseText.Write([1, 2, 3, 4, 5, 6, 7, 8, 9, 10]);

        // The text is read lowercased, so reading must not depend on case.
        Assert.True(LicenseText.TryRead(text.ToLowerInvariant(), out var body));
        Assert.Equal([1, 2, 3, 4, 5, 6, 7, 8, 9, 10], body);
        // Changes only the first character, to a value that always differs from it, so the check
        // must catch the change.
        var slipped = (text[0] == '0' ? '1' : '0') + text[1..];
        Assert.False(LicenseText.TryRead(slipped, out _));
    }

    [Fact]
    public void A_deactivation_code_round_trips_and_rejects_another_text()
    {
        var code = new DeactivationCode
        {
            Product = "telnerix",
            Machine = Machine,
            LicenseId = Guid.NewGuid(),
            DeactivatedOn = DateTimeOffset.FromUnixTimeSeconds(1_800_000_000),
        };

        Assert.True(DeactivationCode.TryRead(code.Write(), out var read));
        Assert.Equal(code, read);
        // A well-formed licence text whose body is not a deactivation code is rejected.
        Assert.False(DeactivationCode.TryRead(LicenseText.Write([1, (byte)'X', 1, 65]), out _));
        Assert.Throws<ArgumentException>(() => (code with { Machine = "not-hex" }).Write());
    }
}
