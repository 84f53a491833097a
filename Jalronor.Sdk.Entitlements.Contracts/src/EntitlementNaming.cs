using System.Globalization;
using System.Reflection;
using System.Text;

namespace Jalronor.Sdk.Entitlements.Contracts;

/// <summary>
/// How an entitlement enum's member is written out as the string everything here publishes and compares
/// it by: the enum's type name, with one <c>Permission</c>, <c>Feature</c>, <c>Plan</c> or <c>Role</c>
/// suffix dropped, names the product, the member's name names the entitlement within it, both are
/// lowercased and snake_cased, and the two are joined with a dot — <c>p12.enterprise</c> for
/// <c>P12Plan.Enterprise</c>. A member named the same as its product is written as that name alone —
/// <c>signing</c> for <c>SigningFeature.Signing</c>.
/// </summary>
/// <remarks>
/// <para>
/// A member carrying a <c>DescribesAttribute</c> with a non-blank <c>Name</c> is written as that name
/// instead, exactly as given.
/// </para>
/// <para>
/// The file every reader and writer of these strings shares, so none of them keeps a copy of the rule
/// that could drift from another's.
/// </para>
/// </remarks>
public static class EntitlementNaming
{
    /// <summary>
    /// What joins a product's name and a member's name.
    /// </summary>
    public const char Separator = '.';

    private const string DescribesAttribute = "DescribesAttribute";
    private const string NameArgument = "Name";

    private static readonly string[] RoleSuffixes = ["Permission", "Feature", "Plan", "Role"];

    /// <summary>
    /// <paramref name="member" /> as the string it is published by, by the rule <see cref="Of(FieldInfo)" />
    /// applies.
    /// </summary>
    /// <typeparam name="TEnum">
    /// The plan, feature, role or permission enum <paramref name="member" /> belongs to. Constrained to
    /// <see cref="Enum" /> so a non-enum struct cannot be passed and silently produce a nonsense prefix
    /// from its type name.
    /// </typeparam>
    /// <param name="member">The member whose string is wanted.</param>
    /// <exception cref="ArgumentException">
    /// <paramref name="member" /> is not a declared member of <typeparamref name="TEnum" />, and so there
    /// is no string to give it.
    /// </exception>
    public static string Of<TEnum>(TEnum member) where TEnum : struct, Enum
    {
        // GetField is looked up by ToString(), so an undefined value (written as a number) or a
        // combined [Flags] value ("A, B") finds no field and throws below.
        FieldInfo? field = typeof(TEnum).GetField(
            member.ToString(), BindingFlags.Public | BindingFlags.Static);

        if (field is null)
        {
            throw new ArgumentException(
                $"'{member}' is no member of the enum '{typeof(TEnum).Name}', so nothing is written under it.",
                nameof(member));
        }

        return Of(field);
    }

    /// <summary>
    /// <typeparamref name="TPlan" />'s product on its own: <see cref="ProductOf(Type)" /> for a type
    /// known at compile time.
    /// </summary>
    /// <typeparam name="TPlan">The product's <c>*Plan</c> enum.</typeparam>
    public static string ProductOf<TPlan>()
        where TPlan : struct, Enum
    {
        return ProductOf(typeof(TPlan));
    }

    /// <summary>
    /// <paramref name="plans" />'s product on its own: the type's name with one <c>Permission</c>,
    /// <c>Feature</c>, <c>Plan</c> or <c>Role</c> suffix dropped, lowercased and snake_cased.
    /// </summary>
    /// <param name="plans">The product's <c>*Plan</c> enum.</param>
    public static string ProductOf(Type plans)
    {
        ArgumentNullException.ThrowIfNull(plans);

        return SnakeCase(WithoutRoleSuffix(plans.Name));
    }

    /// <summary>
    /// <paramref name="member" /> as the string it is published by: its <c>DescribesAttribute</c> name
    /// when it carries one; otherwise its declaring type's product name and its own name, both
    /// snake_cased and joined by <see cref="Separator" />, or its own name alone when the two are the
    /// same.
    /// </summary>
    /// <param name="member">The member's reflected field.</param>
    public static string Of(FieldInfo member)
    {
        ArgumentNullException.ThrowIfNull(member);

        // An explicit name is returned as written: no snake_casing and no product prefix.
        string? explicitName = ExplicitNameOf(member);
        if (explicitName is not null)
        {
            return explicitName;
        }

        // For example "P12Plan" drops "Plan" and becomes "p12", and "SigningFeature" becomes
        // "signing".
        string product = SnakeCase(WithoutRoleSuffix(member.DeclaringType!.Name));
        string name = SnakeCase(member.Name);

        // When the product and the name match, the name is written alone: SigningFeature.Signing
        // gives "signing". An empty product, from a type name that reduces to underscores, also
        // writes the name alone, so no leading dot appears.
        return product.Length != 0 && !string.Equals(product, name, StringComparison.Ordinal)
            ? $"{product}{Separator}{name}"
            : name;
    }

    private static string? ExplicitNameOf(FieldInfo member)
    {
        // The attribute is matched by type name only, from any namespace, and read through
        // CustomAttributes, so it is never instantiated. Only a named Name argument counts, not a
        // constructor argument. A blank Name falls through to the derived string.
        return member.CustomAttributes
            .Where(static attribute => string.Equals(
                attribute.AttributeType.Name, DescribesAttribute, StringComparison.Ordinal))
            .SelectMany(static attribute => attribute.NamedArguments)
            .Where(static argument => string.Equals(
                argument.MemberName, NameArgument, StringComparison.Ordinal))
            .Select(static argument => argument.TypedValue.Value as string)
            .FirstOrDefault(static name => !string.IsNullOrWhiteSpace(name));
    }

    private static string WithoutRoleSuffix(string declaring)
    {
        // Only the first matching suffix is dropped, and only once: "RolePlan" becomes "Role". A
        // type named just "Plan" keeps its whole name, because the length check requires something
        // to be left.
        foreach (string suffix in RoleSuffixes)
        {
            if (declaring.Length > suffix.Length
                && declaring.EndsWith(suffix, StringComparison.Ordinal))
            {
                return declaring[..^suffix.Length];
            }
        }

        return declaring;
    }

    // An underscore between two words, never two in a row, and none at either end.
    private static string SnakeCase(string name)
    {
        StringBuilder written = new(name.Length + 4);

        for (int index = 0; index < name.Length; index++)
        {
            char character = name[index];

            // An underscore in the source becomes one separator, so "Foo__Bar" and "Foo_Bar" both
            // give "foo_bar".
            if (character == '_')
            {
                Separate(written);
                continue;
            }

            // A capital opens a new word, except inside a run of capitals: `IPAddress` is written
            // `ip_address`, not `i_p_address`.
            if (char.IsUpper(character) && index > 0 && StartsAWord(name, index))
            {
                Separate(written);
            }

            // The invariant culture keeps results the same on every machine; under some cultures
            // 'I' would lowercase to a different letter.
            written.Append(char.ToLower(character, CultureInfo.InvariantCulture));
        }

        // Separate never adds a leading underscore, so this trim only removes a trailing one left
        // by a source name ending in '_'.
        return written.ToString().Trim('_');
    }

    // A capital starts a word when what comes before it is not a capital, or when it is the last
    // capital of a run and a lowercase letter follows it.
    private static bool StartsAWord(string name, int index)
    {
        // && binds tighter than ||. In "IPAddress", 'P' follows a capital and has 'A' after it, so
        // it joins the run; 'A' has 'd' after it, so it opens "address". Digits never open a word:
        // "Level2" gives "level2".
        return !char.IsUpper(name[index - 1])
            || index + 1 < name.Length && char.IsLower(name[index + 1]);
    }

    private static void Separate(StringBuilder written)
    {
        // Refusing a separator at the start or after another one is what keeps underscores single
        // and never leading.
        if (written.Length > 0 && written[written.Length - 1] != '_')
        {
            written.Append('_');
        }
    }
}
