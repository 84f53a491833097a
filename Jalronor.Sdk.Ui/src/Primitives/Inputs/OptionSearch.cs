namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>How a list searched as it is typed into waits for the typing to pause.</summary>
public static class OptionSearch
{
    /// <summary>The pause after the last key before the search is asked.</summary>
    public static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(300);
}
