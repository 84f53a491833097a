namespace Jalronor.Sdk.Ui.Components.Overlays;

internal static class DialogSizing {
    public static DialogSize Fitted(DialogSize min, int width, int height, (int, int)? max) {
        // Without a positive width and height for the space, only the minimum applies, with no
        // upper bound.
        if (max is not (> 0, > 0) l) return new() { Width = Math.Max(min.Width, width), Height = Math.Max(min.Height, height) };
        return new() { Width = Within(min.Width, width, Greatest(l.Item1)), Height = Within(min.Height, height, Greatest(l.Item2)) };
    }

    /// <summary>
    /// Integer math truncates: 1000 gives 900, 5 gives 4.
    /// </summary>
    static int Greatest(int v) => v * 90 / 100;

    /// <summary>
    /// The cap wins over the minimum when they conflict.
    /// </summary>
    static int Within(int min, int value, int max) => Math.Min(Math.Max(min, value), max);
}
