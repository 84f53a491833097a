namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>
/// Stepping through a list that may hold options nobody may pick, shared with the <see cref="Dropdown"/>.
/// </summary>
internal static class OptionSteps
{
    /// <summary>
    /// The index to <em>open</em> the list with: the chosen value's row when it may be picked, otherwise
    /// the first row that may.
    /// </summary>
    public static int Opening(
        IReadOnlyList<DropdownOption> options,
        string value)
    {
        // Returns the first matching row, so with duplicate values the earliest pickable one wins.
        for (var index = 0; index < options.Count; index++)
        {
            if (options[index].Value == value && !options[index].Disabled)
            {
                return index;
            }
        }

        // Chosen value missing or disabled: starts before index 0 to find the first pickable row,
        // or -1 when there is none.
        return Step(options, -1, +1);
    }

    /// <summary>The option <paramref name="steps"/> away, skipping over disabled ones; staying on its own past the end.</summary>
    public static int Step(IReadOnlyList<DropdownOption> options, int current, int steps)
    {
        return Step(
            options.Count,
            index => !options[index].Disabled,
            current,
            steps);
    }

    /// <summary>
    /// The first index, counting from <paramref name="current"/> in the direction of <paramref name="direction"/>,
    /// that <paramref name="accepts"/> accepts. Stepping back from <c>-1</c> starts at the last index.
    /// Past the end it stays put on <paramref name="current"/>.
    /// </summary>
    public static int Step(int total, Func<int, bool> accepts, int current, int direction)
    {
        // From -1 going back, the scan starts at total-1; e.g. total 5, current -1, direction -1
        // first checks 4.
        for (var at = (current < 0 && direction < 0 ? total : current) + direction; at >= 0 && at < total; at += direction)
        {
            if (accepts(at))
            {
                return at;
            }
        }

        // Returns current unchanged when nothing further is accepted, so stepping past either end
        // stays put.
        return current;
    }
}
