using System.Runtime.CompilerServices;
using System.Text;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
/// Limits for floating tool windows, compared and printed by value like a record. Any new field
/// must also be added to Equals, GetHashCode and PrintMembers.
/// </summary>
internal sealed class FloatingToolWindowOptions : IEquatable<FloatingToolWindowOptions>
{
    /// <summary>
    /// Contains the minimum width of the floating tool window.
    /// </summary>
    private readonly int minWidth;

    /// <summary>
    /// Contains the minimum height of the floating tool window.
    /// </summary>
    private readonly int minHeight;

    /// <summary>
    /// Contains the maximum percent of the floating tool window.
    /// </summary>
    private readonly int maxPercent;

    /// <summary>
    /// Contains the header of the floating tool window.
    /// </summary>
    private readonly int headerHeight;

    /// <summary>
    /// Gets the <see cref="Type"/> representing the equality of <see cref="FloatingToolWindowOptions"/>.
    /// </summary>
    private Type EqualityContract
    {
        // Always typeof(FloatingToolWindowOptions). The class is sealed, so the contract check in
        // Equals passes whenever other is non-null.
        get => typeof(FloatingToolWindowOptions);
    }

    /// <summary>
    /// Gets or initializes the minimum width of the floating tool window.
    /// </summary>
    public required int MinimumWidth
    {
        get => minWidth;
        init => minWidth = value;
    }

    /// <summary>
    /// Gets or initializes the minimum height of the floating tool window.
    /// </summary>
    public required int MinimumHeight
    {
        get => minHeight;
        init => minHeight = value;
    }

    /// <summary>
    /// Gets or initializes the maximum percent of the floating tool window.
    /// </summary>
    public required int MaximumPercent
    {
        // No range is enforced here; the value is kept as given.
        get => maxPercent;
        init => maxPercent = value;
    }

    /// <summary>
    /// Gets or initializes the header of the floating tool window.
    /// </summary>
    public required int Header
    {
        // Stored in headerHeight, but printed under the name Header.
        get => headerHeight;
        init => headerHeight = value;
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(nameof(FloatingToolWindowOptions));
        builder.Append(" { ");
        if (PrintMembers(builder)) builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Appends the members of the current <see cref="FloatingToolWindowOptions"/> instance.
    /// </summary>
    /// <param name="builder">The string builder used to append the members.</param>
    /// <returns>True if the members were appended; otherwise, false.</returns>
    private bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("MinimumWidth = ");
        builder.Append(MinimumWidth.ToString());
        builder.Append(", MinimumHeight = ");
        builder.Append(MinimumHeight.ToString());
        builder.Append(", MaximumPercent = ");
        builder.Append(MaximumPercent.ToString());
        builder.Append(", Header = ");
        builder.Append(Header.ToString());
        return true;
    }

    /// <inheritdoc/>
    public static bool operator !=(FloatingToolWindowOptions? left, FloatingToolWindowOptions? right)
    {
        return !(left == right);
    }

    /// <inheritdoc/>
    public static bool operator ==(FloatingToolWindowOptions? left, FloatingToolWindowOptions? right)
    {
        // Two nulls compare equal; a null and a non-null never do.
        return ReferenceEquals(left, right) || (left is not null && left.Equals(right));
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Fields are folded in a fixed order, so MinimumWidth 200 with MinimumHeight 100 hashes
        // differently from the reverse.
        return (((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(minWidth)) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(minHeight)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(maxPercent)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(headerHeight);
    }

    /// <inheritdoc/>
    public override bool Equals(object? obj)
    {
        // Null, or any object that is not a FloatingToolWindowOptions, gives false.
        return Equals(obj as FloatingToolWindowOptions);
    }

    /// <inheritdoc/>
    public bool Equals(FloatingToolWindowOptions? other)
    {
        // Fields are compared directly, so two instances built from the same four values are equal
        // and work as the same dictionary key.
        return ReferenceEquals(this, other) || (other is not null && EqualityContract == other.EqualityContract && EqualityComparer<int>.Default.Equals(minWidth, other.minWidth) && EqualityComparer<int>.Default.Equals(minHeight, other.minHeight) && EqualityComparer<int>.Default.Equals(maxPercent, other.maxPercent) && EqualityComparer<int>.Default.Equals(headerHeight, other.headerHeight));
    }
}
