using Jalronor.Sdk.Ui.Components.Terminals;
using ZenvoMex.Contracts.Terminals;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>One terminal beside the cluster tree: the pod and, once more than one is open, which.</summary>
internal sealed class TerminalTab
{
    public string Key { get; } = Guid.NewGuid().ToString("N");

    public required string Namespace { get; init; }

    public required string Pod { get; init; }

    public required string Container { get; init; }

    public int Number { get; init; }

    public string Title => Number == 0 ? $"{Pod} · {Container}" : $"{Pod} · {Container} ({Number})";

    public Terminal? View { get; set; }

    // What the rendering hook has been asked to show — the whole backlog once, then the fragments
    // the pump read since. Present from the moment the tab exists, so what lands before the cursor
    // does is kept rather than dropped.
    public TerminalFeed Feed { get; } = new();

    // A new tab opens into the typing. The tabs already there were left for the click that made
    // them one — consumed by the view's first render, so it cannot be replayed later.
    public bool Focusing { get; set; } = true;

    // The keystrokes already sent, one after another, and what it is waiting behind. Tasks begun as
    // each key arrives would run at once instead.
    public Task Told { get; set; } = Task.CompletedTask;

    public ZenvoMex.Contracts.Terminals.TerminalSize Size { get; set; } = new()
    {
        Columns = 120,
        Rows = 40,
    };

    public bool Opening { get; set; }

    public Guid? Shell { get; set; }

    /// <summary>Whether its shell runs on the node: a live tab already has its shell.</summary>
    public bool IsLive => Shell is not null;

    public CancellationTokenSource? Reading { get; set; }

    public bool Ended { get; set; }

    public int? ExitCode { get; set; }

    public PodTerminalRefusal? Refusal { get; set; }
}
