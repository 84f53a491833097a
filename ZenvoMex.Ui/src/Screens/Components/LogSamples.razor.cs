/*
 * Drives sample log viewers with fixed, localized text instead of a live stream. On initialization
 * one buffer gets a stamped sample and is ended. Choosing a container or switching to the previous
 * run clears that buffer and writes it again. A second buffer stays empty until Start fills it,
 * which models the waiting state. Closing a tab rebuilds the header items from the remaining
 * names.
 */
using Jalronor.Sdk.Ui.Components.Shell;
using ZenvoMex.Contracts.Logs;
using ZenvoMex.Ui.Components.Logs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Screens.Components;

/// <summary>
/// The Logs viewers — a stripe button on Components' own stripe, the Logs
/// tool window, and two viewers for its two states: streaming, and waiting
/// to start, with a notice and a Retry.
/// </summary>
public partial class LogSamples : ComponentBase
{
    [Inject]
    private IStringLocalizer<ComponentsScreen> Text { get; set; } = null!;

    private static readonly IReadOnlyList<string> Containers = ["app", "proxy"];
    private static readonly PreviousContainerView ThePrevious = new() { Reason = "Error", ExitCode = 1 };
    /// <summary>
    /// Every stamp is counted from this fixed instant, so the timestamps are the same on every run.
    /// </summary>
    private static readonly DateTimeOffset TheFirstInstant = new(2026, 9, 30, 12, 0, 0, TimeSpan.Zero);

    private const string TheFirst = "web-7d4b9-x2x8k";
    private const string TheSecond = "worker-5c8f7-q9z2m";
    private const string TheContainer = "app";

    /// <summary>
    /// Streaming buffer, which is rewritten by Write.
    /// </summary>
    private readonly LogLines _lines = new();
    /// <summary>
    /// Waiting buffer, which stays empty until Start appends to it.
    /// </summary>
    private readonly LogLines _waiting = new();
    private readonly List<string> _tabs = [TheFirst, TheSecond];
    private readonly string _toolWindowId = UiIds.For("components") + "-logs";

    private bool _open;
    private int _toolWindowHeight;
    private Jalronor.Sdk.Desktop.Layout.ToolWindowLimits _limits;

    private SplitterLimits SplitterLimits => new()
    {
        Minimum = _limits.Minimum,
        Maximum = _limits.Maximum,
        Default = _limits.Default,
    };

    /// <summary>The limits the editor area lets the window have.</summary>
    private static Jalronor.Sdk.Desktop.Layout.ToolWindowLimits
        LimitsIn(int area) =>
        Jalronor.Sdk.Desktop.Layout.ToolWindowSizing.LimitsWithin(
            Jalronor.Sdk.Desktop.Layout.ToolWindowSide.Bottom,
            Math.Max(area, 0),
            Jalronor.Sdk.Desktop.Layout.ToolWindowSizing.MinimumOn(
                Jalronor.Sdk.Desktop.Layout.ToolWindowSide.Bottom),
            Jalronor.Sdk.Desktop.Layout.ToolWindowSizing.EditorMinimumOn(
                Jalronor.Sdk.Desktop.Layout.ToolWindowSide.Bottom));

    /// <summary>
    /// The upper bound is the larger of Minimum and Maximum, so Math.Clamp never gets max below
    /// min, which would throw. With Minimum 120 and Maximum 80 the range collapses to 120..120 and
    /// the height is 120.
    /// </summary>
    private int ToolWindowHeight { get => Math.Clamp(_toolWindowHeight, _limits.Minimum, Math.Max(_limits.Minimum, _limits.Maximum)); }
    private string _tab = TheFirst;
    private string _container = TheContainer;
    private IReadOnlyList<Jalronor.Sdk.Ui.Components.Tabs.HeaderTabItem> Tabs { get; set; } = [new() { Key = TheFirst, Label = TheFirst }, new() { Key = TheSecond, Label = TheSecond }];
    private bool _following, _followingTheSecond, _readingPrevious;
    private bool _softWrap, _timestamps, _softWrapTheSecond, _timestampsTheSecond;
    private bool _started;

    protected override void OnInitialized()
    {
        Write();
    }

    private void Start()
    {
        // Start always writes the sample for TheContainer, whatever container is currently chosen.
        _started = true;
        _waiting.Append(Stamped(Text["Components_Logs_Sample", TheContainer]));
    }

    private void Choose(string name)
    {
        _container = name;
        _readingPrevious = false;
        // The buffer is cleared first so that only the new container's sample shows; without this
        // each choice would pile onto the last.
        _lines.Clear();
        Write();
    }

    private void ReadPrevious(bool previous)
    {
        _readingPrevious = previous;
        _lines.Clear();
        Write();
    }

    private void Write()
    {
        _lines.Append(Stamped(_readingPrevious
            ? Text["Components_Logs_PreviousSample", _container]
            : Text["Components_Logs_Sample", _container]));
        _lines.End();
    }

    /// <summary>
    /// Each line of the sample stamped the way the real ones are — a second
    /// after the last — so the timestamps have something to show.
    /// </summary>
    private static List<LogLine> Stamped(string sample)
    {
        // Each newline-separated piece becomes one LogLine, and an empty sample still yields one
        // empty line.
        string[] lines = sample.Split('\n');
        List<LogLine> stamped = new(lines.Length);
        for (int line = 0; line < lines.Length; line++)
            stamped.Add(new()
            {
                Text = lines[line],
                At = TheFirstInstant
                    .AddSeconds(line)
                    .AddMilliseconds(line * 137),
            });
        return stamped;
    }

    /// <summary>Closing the selected tab selects the first one left.</summary>
    private void Close(string key)
    {
        _tabs.Remove(key);
        Tabs = [.. _tabs.Select(tab => new Jalronor.Sdk.Ui.Components.Tabs.HeaderTabItem { Key = tab, Label = tab })];
        // A key that is not in the list changes nothing but still rebuilds Tabs. Closing an
        // unselected tab keeps the selection, and closing the last tab leaves _tab null.
        if (_tab == key) _tab = _tabs.Count > 0 ? _tabs[0] : null!;
    }
}
