namespace Jalronor.Sdk.Security.Authorization;

/// <summary>One permission at one level, written <c>permission:level</c>.</summary>
public readonly record struct Access(string Permission, AccessLevel Level)
{
    /// <summary>Whether this access reaches <paramref name="level"/>.</summary>
    public bool Satisfies(AccessLevel level) => Level >= level;

    /// <summary>Reads <c>permission:level</c>; the level by its name, in any case.</summary>
    public static bool TryParse(string? text, IFormatProvider? provider, out Access access)
    {
        access = default;
        // The level follows the last colon, so a permission may itself hold colons.
        var colon = text?.LastIndexOf(':') ?? -1;
        if (colon <= 0 || colon == text!.Length - 1)
            return false;
        var level = text[(colon + 1)..];
        // A number is not a level's name, though Enum.TryParse would take it.
        if (!char.IsLetter(level[0]) ||
            !Enum.TryParse<AccessLevel>(level, ignoreCase: true, out var parsed) ||
            !Enum.IsDefined(parsed))
            return false;
        access = new Access(text[..colon], parsed);
        return true;
    }
}
