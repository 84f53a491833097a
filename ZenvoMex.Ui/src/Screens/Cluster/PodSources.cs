using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.Extensions.Logging;
using ZenvoMex.Ui.Components.Logs;
using ZenvoMex.Ui.Components.Metrics;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>Forwards the pod failures it is handed whenever its parameters are set and the list is not
/// empty.</summary>
internal sealed class PodFailuresHeard : Microsoft.AspNetCore.Components.ComponentBase
{
    [Microsoft.AspNetCore.Components.Parameter, Microsoft.AspNetCore.Components.EditorRequired]
    public required System.Collections.Immutable.ImmutableList<ClusterScreen.HeardFailure> Heard { get; set; }

    [Microsoft.AspNetCore.Components.Parameter, Microsoft.AspNetCore.Components.EditorRequired]
    public required Action<System.Collections.Immutable.ImmutableList<ClusterScreen.HeardFailure>> Tell { get; set; }

    protected override void OnParametersSet()
    {
        // This runs on every parameter set, so the same non-empty list is forwarded again on each
        // re-render; an empty list is never forwarded.
        if (Heard.Count > 0) Tell(Heard);
    }
}

/// <summary>One live log source per pod, shared by every tab that watches it, so the color dot stays
/// consistent wherever it appears.</summary>
internal sealed class PodSources
{
    private readonly System.Threading.Lock _gate = new();
    private readonly Dictionary<string, LogViewSource> _sources = new(StringComparer.Ordinal);

    /// <summary>The pod's source, created on first ask: named by its name's last segment, colored from the
    /// panel palette by the pod's rank of first appearance.</summary>
    public LogViewSource Of(string pod)
    {
        // The check and the insert happen under one lock, so two callers asking for a new pod at
        // the same time get the same source and the pod's rank is counted only once.
        lock (_gate)
        {
            if (!_sources.TryGetValue(pod, out var source))
            {
                // The color is picked by the count of pods seen so far, so once that count passes
                // the palette's size the colors wrap and repeat. A pod keeps its color for as long
                // as this instance lives.
                var palette = Enum.GetValues<ProjectColor>();
                source = new LogViewSource { Name = SuffixOf(pod), Color = palette[_sources.Count % palette.Length] };
                _sources[pod] = source;
            }
            return source;
        }
    }

    /// <summary>The pod's name after its last dash ("web-7c9d8-abcde" is "abcde"); a name without a dash, or
    /// ending in one, stays whole.</summary>
    public static string SuffixOf(string pod)
    {
        var dash = pod.LastIndexOf('-');
        // A trailing dash would leave an empty name, so such a name stays whole; for example,
        // "web-" stays "web-". A leading dash is still split off, so "-x" becomes "x".
        return dash < 0 || dash == pod.Length - 1 ? pod : pod[(dash + 1)..];
    }
}
