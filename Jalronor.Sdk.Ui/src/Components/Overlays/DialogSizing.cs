/*
 * Clamps a dialog size up to given minimums and, when both window sides are positive, down to 90%
 * of each window side.
 */
namespace Jalronor.Sdk.Ui.Components.Overlays;

internal static class DialogSizing {
    public static DialogSize Fitted(DialogSize size, int minimumWidth, int minimumHeight, (int, int)? window) {
        if (window is not (> 0, > 0) measured) return new() { Width = Math.Max(size.Width, minimumWidth), Height = Math.Max(size.Height, minimumHeight) };
        return new() { Width = Within(size.Width, minimumWidth, Greatest(measured.Item1)), Height = Within(size.Height, minimumHeight, Greatest(measured.Item2)) };
    }

    /// <summary>
    /// Integer arithmetic: a 1000-pixel side gives a cap of 900, and 1005 gives 904.
    /// </summary>
    static int Greatest(int length) => length * 90 / 100;

    /// <summary>
    /// The cap is applied last, so it wins when the minimum exceeds it.
    /// </summary>
    static int Within(int value, int min, int max) => Math.Min(Math.Max(min, value), max);
}
