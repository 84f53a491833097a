using Jalronor.Sdk.Desktop.Layout;

namespace ZenvoMex.Application.Layout;

/// Telnerix's own tool windows and how they first stand: their ids, their places, and their sizes,
///   each set once when the SDK declares the frame's defaults.
public static class TelnerixWindowLayout
{
    /// The Resources tool window.
    public const string Resources = "resources";

    /// The Logs tool window.
    public const string Logs = "logs";

    /// The Terminal tool window.
    public const string Terminal = "terminal";

    /// The Analysis window.
    public const string Analysis = "analysis";

    /// The tab behind Analysis's run list and findings.
    public const string AnalysisFailures = "analysis-failures";

    /// The tab behind Analysis's reliability and saturation figures.
    public const string AnalysisReliability = "analysis-reliability";

    /// The tab behind Analysis's recommendations.
    public const string AnalysisRecommendations = "analysis-recommendations";

    /// Declares where Telnerix's tool windows stand at the very first start.
    public static void Declare(WindowLayoutDefaults defaults)
    {
        // A null set of defaults is refused before any window is declared.
        ArgumentNullException.ThrowIfNull(defaults);
        // Only Resources is declared open at first start. Logs, Terminal and Analysis share the
        // right side at one width of 268, with Terminal and Analysis given orders 1 and 2.
        defaults
            .ToolWindow(Resources, new ToolWindowPosition { Side = ToolWindowSide.Left, Size = 280, IsOpen = true })
            .ToolWindow(Logs, new ToolWindowPosition { Side = ToolWindowSide.Right, Size = 268 })
            .ToolWindow(Terminal, new ToolWindowPosition { Side = ToolWindowSide.Right, Order = 1, Size = 268 })
            .ToolWindow(Analysis, new ToolWindowPosition { Side = ToolWindowSide.Right, Order = 2, Size = 268 });
    }

    /// The scope a place keeps its windows in for one context, so a window shared by every context
    ///   saves its place apart for each of them.
    public static string ScopeOf(string context)
    {
        ArgumentNullException.ThrowIfNull(context);
        // The context name is the scope as it stands, so places are kept apart exactly as far as
        // context names differ.
        return context;
    }
}
