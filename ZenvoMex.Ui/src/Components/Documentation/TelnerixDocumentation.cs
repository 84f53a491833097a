/*
 * Declares the telnerix documentation topic ids and registers each one with a DocumentationBuilder
 * through a chain of Topic calls. Most topics go through the shared Captured callback. Yaml and
 * ScaleAndRollout also set the flag inline and attach help entries from TelnerixHelp. PortForward
 * gets a null callback instead.
 */
using Jalronor.Sdk.Desktop.Ui.Components.Documentation;
using ZenvoMex.Ui.Components.Help;

namespace ZenvoMex.Ui.Components.Documentation;

/// <summary>
/// Registers this product's documentation topics. Topic ids are <c>telnerix.</c>-prefixed.
/// </summary>
public sealed class TelnerixDocumentation
{
    public const string Clusters = "telnerix.clusters";

    public const string Resources = "telnerix.resources";

    public const string Yaml = "telnerix.yaml";

    public const string LogsAndTerminal = "telnerix.logs-and-terminal";

    public const string ScaleAndRollout = "telnerix.scale-and-rollout";

    public const string PortForward = "telnerix.port-forward";

    public const string OverviewAndAnalysis = "telnerix.overview-and-analysis";
    public const string Metrics = "telnerix.metrics";
    public const string Dashboards = "telnerix.dashboards";
    public const string TimelineAndTopology = "telnerix.timeline-and-topology";

    /// <summary>
    /// With a private constructor, the class cannot be created outside itself; callers use only its
    /// constants and the static Register.
    /// </summary>
    private TelnerixDocumentation()
    {
    }

    /// <summary>
    /// Registers all ten ids in the order written, each Topic call pairing an id with a callback
    /// that sets that topic's options.
    /// </summary>
    internal static void Register(DocumentationBuilder documentation) => documentation
        .Topic(Clusters, Captured)
        .Topic(Resources, Captured)
        .Topic(Yaml, topic =>
        {
            topic.Captured = true;
            topic.Help = [TelnerixHelp.ServerSideApply];
        })
        .Topic(LogsAndTerminal, Captured)
        .Topic(ScaleAndRollout, topic =>
        {
            topic.Captured = true;
            topic.Help = [TelnerixHelp.Scale, TelnerixHelp.Autoscaler, TelnerixHelp.Restart, TelnerixHelp.Undo];
        })
        // Registered without a captured screenshot.
        .Topic(PortForward, null)
        .Topic(OverviewAndAnalysis, Captured)
        .Topic(Metrics, Captured)
        .Topic(Dashboards, Captured)
        .Topic(TimelineAndTopology, Captured);

    /// <summary>
    /// Shared callback for topics that need only the captured flag and no help entries.
    /// </summary>
    private static void Captured(DocumentationTopicOptions topic)
    {
        topic.Captured = true;
    }
}
