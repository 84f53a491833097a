using System.Runtime.CompilerServices;
using System.Text;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
/// Immutable size compared by value, with record-style equality, hashing and printing written by
/// hand. Any new field must also be added to Equals, GetHashCode and PrintMembers.
/// </summary>
public sealed class AreaSize : IEquatable<AreaSize>
{
    /// <summary>
    /// Contains the width of the area size.
    /// </summary>
    private readonly int width;

    /// <summary>
    /// Contains the height of the area size.
    /// </summary>
    private readonly int height;

    /// <summary>
    /// Gets <see cref="Type"/> representing the equality of <see cref="AreaSize"/>.
    /// </summary>
    private Type EqualityContract
    {
        get => typeof(AreaSize);
    }

    /// <summary>
    /// Gets or initializes the width of the area size.
    /// </summary>
    public required int Width
    {
        get => width;
        init => width = value;
    }

    /// <summary>
    /// Gets or initializes the height of the area size.
    /// </summary>
    public required int Height
    {
        get => height;
        init => height = value;
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(nameof(AreaSize));
        builder.Append(" { ");
        // PrintMembers always returns true, so the output has the form "AreaSize { Width = 3,
        // Height = 4 }".
        if (PrintMembers(builder)) builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Appends the members of the current <see cref="AreaSize"/> instance.
    /// </summary>
    /// <param name="builder">The string builder used to append the members.</param>
    /// <returns>True if the members were appended; otherwise, false.</returns>
    private bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException instead of overflowing when the stack is
        // nearly exhausted.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("Width = ");
        builder.Append(Width.ToString());
        builder.Append(", Height = ");
        builder.Append(Height.ToString());
        return true;
    }

    /// <inheritdoc/>
    public static bool operator !=(AreaSize? left, AreaSize? right)
    {
        return !(left == right);
    }

    /// <inheritdoc/>
    public static bool operator ==(AreaSize? left, AreaSize? right)
    {
        // ReferenceEquals makes two nulls equal, and "is not null" avoids calling this operator
        // recursively.
        return ReferenceEquals(left, right) || (left is not null && left.Equals(right));
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Products wrap on overflow in the default unchecked context. Field order matters: Width
        // 3/Height 4 and Width 4/Height 3 always differ by 1521134296 modulo 2^32.
        return (((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(width)) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(height);
    }

    /// <inheritdoc/>
    public override bool Equals(object? obj)
    {
        return Equals(obj as AreaSize);
    }

    /// <inheritdoc/>
    public bool Equals(AreaSize? other)
    {
        return ReferenceEquals(this, other) || (other is not null && EqualityContract == other.EqualityContract && EqualityComparer<int>.Default.Equals(width, other.width) && EqualityComparer<int>.Default.Equals(height, other.height));
    }
}
