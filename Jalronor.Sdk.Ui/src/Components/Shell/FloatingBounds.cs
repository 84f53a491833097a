using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
/// Sealed record that declares EqualityContract, PrintMembers, ToString, GetHashCode, Equals and
/// the copy constructor itself, so the compiler uses these instead of synthesizing them. It still
/// generates ==, != and Equals(object) on top of Equals(FloatingBounds).
/// </summary>
public sealed record FloatingBounds
{
    /// <summary>
    /// Contains the X-axis.
    /// </summary>
    private readonly int x;

    /// <summary>
    /// Contains the Y-axis.
    /// </summary>
    private readonly int y;

    /// <summary>
    /// Contains the width of the bounds.
    /// </summary>
    private readonly int width;

    /// <summary>
    /// Contains the height of the bounds.
    /// </summary>
    private readonly int height;

    /// <summary>
    /// Gets <see cref="Type"/> representing the equality of <see cref="FloatingBounds"/>.
    /// </summary>
    private Type EqualityContract
    {
        get => typeof(FloatingBounds);
    }

    /// <summary>
    /// Gets or initializes the X-axis.
    /// </summary>
    public required int X
    {
        get => x;
        init => x = value;
    }

    /// <summary>
    /// Gets or initializes the Y-axis.
    /// </summary>
    public required int Y
    {
        get => y;
        init => y = value;
    }

    /// <summary>
    /// Gets or initializes the width of the bounds.
    /// </summary>
    public required int Width
    {
        get => width;
        init => width = value;
    }

    /// <summary>
    /// Gets or initializes the height of the bounds.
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
        builder.Append(nameof(FloatingBounds));
        builder.Append(" { ");
        // Output has the form "FloatingBounds { X = 10, Y = 20, Width = 300, Height = 200 }".
        if (PrintMembers(builder)) builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Appends the members of the current <see cref="FloatingBounds"/> instance.
    /// </summary>
    /// <param name="builder">The string builder used to append the members.</param>
    /// <returns>True if the members were appended; otherwise, false.</returns>
    private bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("X = ");
        builder.Append(X.ToString());
        builder.Append(", Y = ");
        builder.Append(Y.ToString());
        builder.Append(", Width = ");
        builder.Append(Width.ToString());
        builder.Append(", Height = ");
        builder.Append(Height.ToString());
        return true;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Fields are folded in the order X, Y, Width, Height. The multiplications wrap on overflow
        // in the default unchecked context.
        return (((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(x)) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(y)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(width)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(height);
    }

    /// <inheritdoc/>
    public bool Equals(FloatingBounds? other)
    {
        return ReferenceEquals(this, other) || (other is not null && EqualityContract == other.EqualityContract && EqualityComparer<int>.Default.Equals(x, other.x) && EqualityComparer<int>.Default.Equals(y, other.y) && EqualityComparer<int>.Default.Equals(width, other.width) && EqualityComparer<int>.Default.Equals(height, other.height));
    }

    /// <summary>
    /// Used by with expressions. The attribute tells the compiler that every required member is set
    /// here, so callers need not set them again.
    /// </summary>
    [SetsRequiredMembers]
    private FloatingBounds(FloatingBounds original)
    {
        // A field left out here would reset to zero in every copy made by a with expression.
        x = original.x;
        y = original.y;
        width = original.width;
        height = original.height;
    }
}
