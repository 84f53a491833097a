using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ZenvoMex.Domain.Clusters;

/// <summary>How a cluster is marked: the same mark for the same name.</summary>
public static class ClusterIdentity
{
    /// <summary>
    /// The FNV-1a 32-bit offset basis and prime. Changing either one gives every existing cluster a
    /// different colour.
    /// </summary>
    private const uint TheOffsetBasis = 2166136261;
    private const uint ThePrime = 16777619;

    private static readonly char[] ThePrefixes = ['/', ':'];
    private static readonly char[] TheWords = ['-', '_', '.', ' '];

    /// <summary>The initials of a cluster's name: taken from the last part of the name that has a word.</summary>
    /// <param name="name">The name of the cluster.</param>
    /// <returns>The initials, empty where the name has no word of its own.</returns>
    public static string InitialsOf(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        // The last slash- or colon-separated part that holds a word wins. For "team/prod-east"
        // that is "prod-east"; for "team/" the empty tail is skipped and "team" is used.
        var word = name.Split(ThePrefixes).LastOrDefault(part => part.Split(TheWords, StringSplitOptions.RemoveEmptyEntries).Length > 0);
        if (word is null)
        {
            return string.Empty;
        }

        var words = word.Split(TheWords, StringSplitOptions.RemoveEmptyEntries);
        // Two words take their first letters ("prod-east" gives "PE"). One word takes up to two
        // letters ("dev" gives "DE", "x" gives "X").
        return (words.Length > 1 ? $"{words[0][0]}{words[1][0]}" : words[0][..Math.Min(2, words[0].Length)]).ToUpper(CultureInfo.InvariantCulture);
    }

    /// <summary>The colour a cluster is marked with: the same colour for the same name.</summary>
    /// <param name="name">The name of the cluster.</param>
    /// <returns>The colour, chosen from the identity colours.</returns>
    public static IdentityColour ColourOf(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        var hash = TheOffsetBasis;
        // Hashing UTF-8 bytes, XOR first and then multiply, keeps the colour the same for the same
        // name across runs and machines.
        foreach (var b in Encoding.UTF8.GetBytes(name))
        {
            hash ^= b;
            // The product is meant to wrap at 32 bits.
            hash *= ThePrime;
        }

        // This assumes IdentityColour's values run from zero with no gaps. Adding a colour changes
        // the divisor and so remaps existing names.
        return (IdentityColour)(hash % Enum.GetValues<IdentityColour>().Length);
    }
}
