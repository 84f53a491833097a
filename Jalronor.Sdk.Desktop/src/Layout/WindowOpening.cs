namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>What to do after an observation of a window that is opening.</summary>
public enum WindowOpeningStep
{
    /// <summary>Nothing yet: wait for the next observation.</summary>
    Wait,

    /// <summary>Ask the system for the wanted size.</summary>
    Ask,

    /// <summary>The window has the wanted size: look once more before letting it go.</summary>
    Settled,

    /// <summary>Stop holding the window: it stayed settled and is active, or the attempts ran out.</summary>
    Abandoned,
}

/// <summary>
/// Settles the first size of a window whose system may ignore or undo a size asked for while it
/// opens: asks for the wanted size up to <see cref="Attempts"/> times, and lets the window go once
/// two observations in a row found it at that size after it was activated.
/// </summary>
public sealed class WindowOpening
{
    int _asked;
    int _settledAt = -1;
    bool _abandoned;

    public required double Width { get; init; }

    public required double Height { get; init; }

    public required int Attempts { get; init; }

    /// <summary>How many observations were made.</summary>
    public int Observed { get; private set; }

    public WindowOpeningStep Observe(double x, double y, double width, double height, bool activated)
    {
        if (_abandoned)
            return WindowOpeningStep.Abandoned;
        Observed++;
        if (Math.Abs(width - Width) < 1 && Math.Abs(height - Height) < 1)
        {
            if (activated && _settledAt == Observed - 1)
                return Abandon();
            _settledAt = Observed;
            return WindowOpeningStep.Settled;
        }
        _settledAt = -1;
        if (_asked >= Attempts)
            return Abandon();
        if (!activated)
            return WindowOpeningStep.Wait;
        _asked++;
        return WindowOpeningStep.Ask;
    }

    /// <summary>Whether a look taken after observation <paramref name="seen"/> is still wanted: nothing was observed since.</summary>
    public bool WaitsOn(int seen) => !_abandoned && Observed == seen;

    WindowOpeningStep Abandon()
    {
        _abandoned = true;
        return WindowOpeningStep.Abandoned;
    }
}
